/*
 * Recomputes per-night tariffs for a reservation and turns one channel booking request into a
 * property reservation, reporting the outcome as OTA XML. fnResTrfCompute clears FC_ROOM_TRN_RS
 * for the reservation and reads its nightly rows from AAFO0M0018. For each night it calls
 * WinTariffPosting.clsCreateTariff to compute amounts, writes them back with a local-time stamp,
 * and copies the first night's figures onto FO_RESERVE. crCreateBooking checks for duplicates,
 * checks room availability through GETPOSITION and creates the reservation through CREATECRRES.
 * Every query runs on the caller's SqlCommand, so all steps share the caller's connection and
 * whatever transaction that command carries.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using CommonFunction;
using System.Text;
using System.Threading;
using WinTariffPosting;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Returns an empty string on every path; its real output is the updated AAFO0M0018 and
        /// FO_RESERVE rows. It runs entirely on cmdTran, so it must be called after the nightly
        /// rows for lResNo exist and before the caller commits.
        /// </summary>
        public string fnResTrfCompute(SqlCommand cmdTran, string lResNo)
        {
            string rtrStr = "";
            StringBuilder objStr = new StringBuilder();
            SqlConnection ObjConn = new SqlConnection();
            SqlDataReader objred;
            string strsqr = "";
            string oldTr = "";

            // The reservation's existing FC_ROOM_TRN_RS rows are removed before any recomputation,
            // so the tariff pass does not leave stale entries behind.
            string strdel = "DELETE FROM FC_ROOM_TRN_RS WHERE COMPANY_ID=@pCompanyId AND REG_NO=@pResNo";
            cmdTran.CommandText = strdel;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@pCompanyId", crCompanyID.Trim());
            cmdTran.Parameters.AddWithValue("@pResNo", lResNo);
            cmdTran.ExecuteNonQuery();
            cmdTran.Parameters.Clear();

            objStr.Clear();
            // T_DT is converted with style 101 to an mm/dd/yyyy string, for example "03/14/2024".
            // That same string is later bound to @pTDate to find the row to update.
            objStr.Append(" SELECT CONVERT(VARCHAR, T_DT,101) AS T_DT, R_TY,RM_TY,T_PX,C_ID,A_DT,D_DT,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,RT_T,D_P,D_A,A_P,CHD1,");
            objStr.Append(" CHD2,CHD3,C1_P,C2_P,C3_P,P_I FROM AAFO0M0018 WHERE COMPANY_ID =@pCompanyId AND R_NO=@pResNo ");
            cmdTran.CommandText = objStr.ToString();
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@pCompanyId", crCompanyID.Trim());
            cmdTran.Parameters.AddWithValue("@pResNo", lResNo);
            objred = cmdTran.ExecuteReader();
            DataTable dtrst = new DataTable();
            dtrst.Load(objred);
            cmdTran.Parameters.Clear();
            string tr = "";
            string plan_incl = "";
            string[] arr;
            string[] cb;
            // This takes the value after '=' in the second ';'-separated entry of the connection
            // string, so "A=x;B=y" gives "y". A string with no second entry, or one with no '=',
            // throws here. The value is overwritten per row at the P_I read below before it is
            // ever used.
            arr = crConString.Split(';');
            cb = arr[1].Trim().Split('=');
            plan_incl = cb[1].Trim();
            string lwincome = "";
            // The company's location sequence number selects its UTC offset from MST_UTC. ISNULL
            // turns a missing value into 0, but a missing company row gives null, and
            // Convert.ToString turns that into an empty string.
            strsqr = "SELECT ISNULL(LOC_SEQ_NO,0) FROM MST_COMPANY WHERE COMPANY_ID=@pCompanyId";
            cmdTran.CommandText = strsqr.ToString();
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@pCompanyId", crCompanyID.Trim());
            string Lsq_no = Convert.ToString(cmdTran.ExecuteScalar());
            cmdTran.Parameters.Clear();

            strsqr = "SELECT UTC_TM FROM MST_UTC WHERE LOC_SEQ_NO=@pLocSeqNo";
            cmdTran.CommandText = strsqr.ToString();
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@pLocSeqNo", Lsq_no.Trim());
            string utc_tm = Convert.ToString(cmdTran.ExecuteScalar());
            cmdTran.Parameters.Clear();

            // The DST lookup runs only when a base offset exists. It compares the current time,
            // shifted by that offset and formatted as "mm/dd/yyyy hh:mm:ss", against each MST_DST
            // window for the location.
            if (utc_tm.Trim() != "")
            {
                strsqr = "SELECT UTC_TM FROM MST_DST WHERE LOC_SEQ_NO=@pLocSeqNo AND (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  @pUtcTm)) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),   @pUtcTm)) ,108),8) between FROM_DT and TO_DATE ";
                cmdTran.CommandText = strsqr.ToString();
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@pLocSeqNo", Lsq_no);
                cmdTran.Parameters.AddWithValue("@pUtcTm", utc_tm.Trim());
                lwincome = Convert.ToString(cmdTran.ExecuteScalar());
                cmdTran.Parameters.Clear();
            }

            // The DST offset wins when a window matches, and otherwise the base offset is used. If
            // neither lookup returned anything, lwincome stays empty, and the updates below fall
            // back to the server clock.
            if (lwincome.Trim() != "") lwincome = lwincome.Trim();
            else lwincome = utc_tm.Trim();

            // The tariff engine is set up only when the reservation has at least one nightly row.
            // It reuses the caller's open connection and command, so its own queries join the same
            // transaction.
            if (dtrst != null && dtrst.Rows.Count > 0)
            {
                WinTariffPosting.clsCreateTariff objTrf = new WinTariffPosting.clsCreateTariff();
                objTrf.DB_TYPE = "1";//For MSSQL
                objTrf.COMPANY_ID = crCompanyID.Trim();
                objTrf.USERID = CRSUserID.Trim();
                objTrf.CONSTR = crConString;
                objTrf.OBJSQLCON = cmdTran.Connection;
                objTrf.OBJSQLCMD = cmdTran;
                try
                {
                    // Rows are processed in the order the reader returned them, and the query has
                    // no ORDER BY.
                    for (int i = 0; i < dtrst.Rows.Count; i++)
                    {
                       

                        // The key joins the rate, room, pax, date, tariff and plan columns of this
                        // row. The first seventeen values are joined without separators, and the
                        // rest are joined with '|'. Two nights give the same key only when all of
                        // these columns match.
                        tr = dtrst.Rows[i]["R_TY"].ToString().Trim() + dtrst.Rows[i]["RM_TY"].ToString().Trim() + dtrst.Rows[i]["T_PX"].ToString().Trim() + dtrst.Rows[i]["C_ID"].ToString().Trim() + dtrst.Rows[i]["A_DT"].ToString().Trim() + dtrst.Rows[i]["D_DT"].ToString().Trim() + dtrst.Rows[i]["T_TR"].ToString().Trim() + dtrst.Rows[i]["T_TR2"].ToString().Trim() + dtrst.Rows[i]["T_TR3"].ToString().Trim() + dtrst.Rows[i]["T_TR4"].ToString().Trim() + dtrst.Rows[i]["T_C1"].ToString().Trim() + dtrst.Rows[i]["T_C2"].ToString().Trim() + dtrst.Rows[i]["T_C3"].ToString().Trim() + dtrst.Rows[i]["T_EA"].ToString().Trim() + dtrst.Rows[i]["RT_T"].ToString().Trim() + dtrst.Rows[i]["D_P"].ToString().Trim() + dtrst.Rows[i]["D_A"].ToString().Trim()
                            + "|" + dtrst.Rows[i]["A_P"].ToString().Trim() + "|" + dtrst.Rows[i]["CHD1"].ToString().Trim() + "|" + dtrst.Rows[i]["CHD2"].ToString().Trim() + "|" + dtrst.Rows[i]["CHD3"].ToString().Trim() + "|" + dtrst.Rows[i]["C1_P"].ToString().Trim() + "|" + dtrst.Rows[i]["C2_P"].ToString().Trim() + "|" + dtrst.Rows[i]["C3_P"].ToString().Trim() + "|" + dtrst.Rows[i]["P_I"].ToString().Trim();
                        // oldTr starts empty, so the first row always takes this branch. Later
                        // rows recompute only when their key differs from the row just before
                        // them. Identical nights that are not adjacent are still recomputed.
                        if (tr != oldTr)
                        {
                            objStr.Clear();
                            // The reservation header is read again for each new key. Rows[0] is
                            // taken, so a missing FO_RESERVE row throws IndexOutOfRangeException,
                            // which the catch below logs, stopping the loop.
                            objStr.Append(" SELECT CONV_RATE,BLOCK_ROOM_NO AS ROOM_NO,K_IND FROM FO_RESERVE WHERE COMPANY_ID =@pCompanyId AND RESERVE_NO=@pResNo ");
                            cmdTran.CommandText = objStr.ToString();
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@pCompanyId", crCompanyID);
                            cmdTran.Parameters.AddWithValue("@pResNo", lResNo);
                            objred = cmdTran.ExecuteReader();
                            DataTable dtrst1 = new DataTable();
                            dtrst1.Load(objred);
                            cmdTran.Parameters.Clear();

                            bool IncludePlanTariff = false;
                            double UpdRTR = 0;
                            double ExtraRev = 0;
                            double Cmt2 = 0;
                            double Cmt3 = 0;

                            double tr2 = dtrst.Rows[i]["T_TR"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtrst.Rows[i]["T_TR"].ToString().Trim());
                            double Bas_Rev1 = dtrst.Rows[i]["T_TR"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtrst.Rows[i]["T_TR"].ToString().Trim());
                            double Conv_Rate1 = dtrst1.Rows[0]["CONV_RATE"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtrst1.Rows[0]["CONV_RATE"].ToString().Trim());
                            string Room_No = dtrst1.Rows[0]["ROOM_NO"].ToString().Trim();
                            double Pkg_Rev1 = dtrst.Rows[i]["A_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtrst.Rows[i]["A_P"].ToString().Trim());
                            double Pkg_Rev2 = dtrst.Rows[i]["A_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtrst.Rows[i]["A_P"].ToString().Trim());
                            string ldate = dtrst.Rows[i]["T_DT"].ToString().Trim();
                            // CHD1 is loaded into the variable named adult, and CHD2 and CHD3 into
                            // child1 and child2, as the query's column list supplies them.
                            int adult = dtrst.Rows[i]["CHD1"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dtrst.Rows[i]["CHD1"].ToString().Trim());
                            int child1 = dtrst.Rows[i]["CHD2"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dtrst.Rows[i]["CHD2"].ToString().Trim());
                            int child2 = dtrst.Rows[i]["CHD3"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dtrst.Rows[i]["CHD3"].ToString().Trim());
                            double c1_p = dtrst.Rows[i]["C1_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtrst.Rows[i]["C1_P"].ToString().Trim());
                            double c2_p = dtrst.Rows[i]["C1_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtrst.Rows[i]["C1_P"].ToString().Trim());
                            Cmt2 = dtrst.Rows[i]["C2_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtrst.Rows[i]["C2_P"].ToString().Trim());
                            Cmt3 = dtrst.Rows[i]["C3_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtrst.Rows[i]["C3_P"].ToString().Trim());
                            int K_Ind = dtrst1.Rows[0]["K_IND"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dtrst1.Rows[0]["K_IND"].ToString().Trim());
                            plan_incl = dtrst.Rows[i]["P_I"].ToString().Trim();
                            string ld = dtrst.Rows[i]["T_DT"].ToString().Trim();

                            StringBuilder objTrfDesc = new StringBuilder();
                            // C2_P and C3_P are passed to the tariff call twice each, once under
                            // their own variables and once through ExtraRev and UpdRTR.
                            ExtraRev = Cmt2;
                            UpdRTR = Cmt3;

                            // fnResTarCmp computes this night's figures and exposes them through
                            // RevenueAmt, PackageAmt and ExtraRevAmt. When it returns false, no
                            // update is issued for this date, but oldTr is still advanced below.
                            if (objTrf.fnResTarCmp(Convert.ToInt64(lResNo), tr2, Bas_Rev1, Conv_Rate1, Room_No, Pkg_Rev1, Pkg_Rev2, plan_incl, c1_p, c2_p, adult, ExtraRev, ExtraRev, child1, Cmt3, UpdRTR, child2, K_Ind, 0, ld, ld, true, "1", false))
                            {
                                objStr.Clear();
                                // The amounts are put into the SQL text through their default
                                // string form, while the keys are passed as parameters.
                                objStr.Append("  UPDATE AAFO0M0018 SET  REVENUE = " + objTrf.RevenueAmt + " , PKG_REV = " + objTrf.PackageAmt + " ,  EXT_REV = " + objTrf.ExtraRevAmt + " ,  ");
                                // With no offset, REV_UPD uses GETDATE with style 108 and keeps
                                // seconds. With an offset, the value is cast to VARCHAR(5), which
                                // cuts 108's hh:mm:ss to hh:mm. For example, 14:35:09 becomes
                                // "03/14/2024 14:35". The LEFT(...,8) then has no further effect.
                                if (lwincome.Trim() == "")
                                    objStr.Append("REV_UPD = CONVERT(VARCHAR,GETDATE(),101)+' '+CONVERT(VARCHAR,GETDATE(),108)  ");
                                else
                                    objStr.Append("REV_UPD = (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), @pOffset)) ,101))  +' ' + LEFT(CONVERT(VARCHAR(5),(SWITCHOFFSET(SYSDATETIMEOFFSET(),  @pOffset)) ,108),8)");

                                // T_Dt is matched against the same mm/dd/yyyy text read at the
                                // top, so only the single night being processed is updated.
                                objStr.Append("  WHERE COMPANY_ID =@pCompanyId AND R_NO =@pResNo AND  T_Dt=@pTDate ");
                                cmdTran.CommandText = objStr.ToString();
                                cmdTran.Parameters.Clear();
                                // @pOffset is bound even on the GETDATE path, where the SQL does
                                // not reference it.
                                cmdTran.Parameters.AddWithValue("@pOffset", lwincome.Trim());
                                cmdTran.Parameters.AddWithValue("@pCompanyId", crCompanyID);
                                cmdTran.Parameters.AddWithValue("@pResNo", lResNo);
                                cmdTran.Parameters.AddWithValue("@pTDate", dtrst.Rows[i]["T_DT"].ToString().Trim());
                                cmdTran.ExecuteNonQuery();
                                cmdTran.Parameters.Clear();
                            }
                            oldTr = tr;
                        }
                        else
                        {
                            // Same key as the previous row, so the amounts left on objTrf by the
                            // last computation are written for this date without calling the
                            // tariff engine again.
                            objStr.Clear();
                            objStr.Append("  UPDATE AAFO0M0018 SET  REVENUE = " + objTrf.RevenueAmt + " , PKG_REV = " + objTrf.PackageAmt + " ,  EXT_REV = " + objTrf.ExtraRevAmt + " ,  ");
                            if (lwincome.Trim() == "")
                                objStr.Append("REV_UPD = CONVERT(VARCHAR,GETDATE(),101)+' '+CONVERT(VARCHAR,GETDATE(),108)  ");
                            else
                                objStr.Append("REV_UPD = (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), @pOffset)) ,101))  +' ' + LEFT(CONVERT(VARCHAR(5),(SWITCHOFFSET(SYSDATETIMEOFFSET(),  @pOffset)) ,108),8)");

                            objStr.Append("  WHERE COMPANY_ID =@pCompanyId AND R_NO =@pResNo AND  T_Dt=@pTDate ");
                            cmdTran.CommandText = objStr.ToString();
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@pOffset", lwincome.Trim());
                            cmdTran.Parameters.AddWithValue("@pCompanyId", crCompanyID);
                            cmdTran.Parameters.AddWithValue("@pResNo", lResNo);
                            cmdTran.Parameters.AddWithValue("@pTDate", dtrst.Rows[i]["T_DT"].ToString().Trim());
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();
                        }

                        // Only the first row's amounts go to the FO_RESERVE header, so the header
                        // reflects the first night in reader order, not a total.
                        if (i == 0)
                        {
                            objStr.Clear();
                            objStr.Append("  UPDATE FO_RESERVE SET  REVENUE = " + objTrf.RevenueAmt + " , PKG_REV = " + objTrf.PackageAmt + " ,  EXT_REV = " + objTrf.ExtraRevAmt + "  WHERE COMPANY_ID =@pCompanyId AND RESERVE_NO=@pResNo ");
                            cmdTran.CommandText = objStr.ToString();
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@pCompanyId", crCompanyID);
                            cmdTran.Parameters.AddWithValue("@pResNo", lResNo);
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();
                        }                        
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        CommonFunction.ClsDataBaseLog objDbL = new CommonFunction.ClsDataBaseLog();
                        objDbL.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception ex1) { }
                }

            }
            return rtrStr;
        }

        /// <summary>
        /// Returns true and a committed OTA_HotelResNotifRS in crResult when a reservation is
        /// created, and false with an error document otherwise. dVal is the index of this room stay
        /// among totRoomStyCnt. PMSRNO is assigned on every return path, set to wsPmrno on success
        /// and 0 on failure.
        /// </summary>
        public bool crCreateBooking(string crTknNo, SqlCommand cmdTran, bool updtResr, int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal, out long PMSRNO,DataTable DtTariffLog)
        {
            clsGDSInterRTR objGDS = new clsGDSInterRTR();
            objGDS.crConString = crConString;
            long newRes = 0;
            // notifRq names the response element that objErr.crError wraps each error message in.
            notifRq = "OTA_HotelResNotifRS";
            XmlDocument SubRef;
            XmlDocument Notifdoc = new XmlDocument();

            bool blnret = true;
            bool chksts = false;
            clsCommonData objCom = new clsCommonData();
           

            // The timestamp uses the company's time from fnGetGlobalTime rather than the machine
            // clock, and the same value stamps both success and error responses.
            DateTime ldate = Convert.ToDateTime(objCom.fnGetGlobalTime(cmdTran,crCompanyID));
            // Time parts are zero-padded, so 09:05:03 stays "09:05:03" in the TimeStamp.
            crTimeSpan = ldate.ToString("yyyy-MM-dd") + "T" + ldate.Hour.ToString("00") + ":" + ldate.Minute.ToString("00") + ":" + ldate.Second.ToString("00");

            try
            {
                // The first letter of the current culture's short date pattern sets IsDBool.
                // "M/d/yyyy" gives false, and "dd/MM/yyyy" gives true. A pattern starting with
                // anything else, such as "yyyy-MM-dd", leaves IsDBool at its previous value.
                string cdf = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;

                if (cdf.Substring(0, 1).ToString().ToUpper() == "M")
                    IsDBool = false;
                else if (cdf.Substring(0, 1).ToString().ToUpper() == "D")
                    IsDBool = true;

                newRes = 0;
                // The duplicate check on criHResId runs only for the first room stay (dVal 0), so
                // later stays of the same booking are not rejected as duplicates of the first. A
                // false result from wsChkDuplicateRec means a duplicate exists.
                if (dVal == 0)
                {
                    string resultnew = string.Empty;

                        blnret = wsChkDuplicateRec(crCompanyID.Trim(), criHResId.Trim(), cmdTran);

                        if (blnret == false)
                        {
                            crResult = "Cannot create Duplicate Booking";
                            SubRef = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                            crResult = SubRef.InnerXml.ToString();
                            PMSRNO = 0;
                            return false;
                        }

                }

                // The base currency is loaded only when crCurrency is null. An empty string from
                // an earlier request is kept as is.
                if (crCurrency == null)
                {
                    crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@pCompanyId";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@pCompanyId", crCompanyID.Trim());
                    crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                }

                int intRoomCount = 0;
                int i = 1;

                if (i != 0)
                {
                    intRoomCount = 1;
                    if (intRoomCount != 0)
                    {
                        crPlanCode = "";
                        try
                        {

                            int ixRoomRow = 1;
                            // For a multi-stay booking with the check flag set, a failed
                            // availability check always reports the fixed text "Rooms Not
                            // Available 1" and logs it.
                            if (roomStyCnt > 1 && rmStyCntChkFlag == true)
                            {
                                if (!(GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", ixRoomRow, cmdTran) == true))
                                {
                                    objDb.wsCloseConnection(false, true);

                                    SubRef = objErr.crError(notifRq, "Rooms Not Available 1", crTknNo, crTimeSpan);
                                    crResult = SubRef.InnerXml.ToString();
                                    try
                                    {
                                        CommonFunction.ClsDataBaseLog objDbL = new CommonFunction.ClsDataBaseLog();
                                        objDbL.fnCreateLogtoDB("Rooms Not Available", crCompanyID, crGdsCode, crConString, crGdsCode);
                                    }
                                    catch (Exception ex) { }
                                    PMSRNO = 0;

                                    return false;
                                }

                                // CREATECRRES receives dVal+1 as a one-based stay number and dVal
                                // itself as the zero-based index. Its return value is the new
                                // reservation number that goes into the response.
                                newRes = CREATECRRES(crRMode, dVal + 1, cmdTran, intRoomCount, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog);
                            }
                            else
                            {
                                if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", ixRoomRow, cmdTran) == true)
                                {
                                    newRes = CREATECRRES(crRMode, dVal + 1, cmdTran, intRoomCount, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog);
                                }
                                else
                                {
                                    // Here a message already set in crResult, for example by
                                    // GETPOSITION, is kept, and only an empty one defaults to
                                    // "Rooms Not Available".
                                    if (crResult == null || crResult == "") crResult = "Rooms Not Available";
                                    objDb.wsCloseConnection(false, true);

                                    SubRef = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                                    crResult = SubRef.InnerXml.ToString();
                                    PMSRNO = 0;

                                    return false;
                                }
                            }

                            // A zero reservation number is treated as failure only on the last
                            // room stay, and crResult is not rebuilt here, so it keeps what
                            // earlier steps left. On earlier stays, a zero is passed through into
                            // the response as ResID_Value "0".
                            if (dVal == (totRoomStyCnt - 1))
                            {
                                if (newRes == 0)
                                {
                                    objDb.wsCloseConnection(false, true);
                                    PMSRNO = 0;

                                    return false;
                                }

                            }

                            // The success response gets an XML declaration, echoes the request's
                            // token and timestamp, and is marked Committed with an empty Success
                            // element.
                            XmlProcessingInstruction PI = Notifdoc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                            Notifdoc.InsertBefore(PI, Notifdoc.ChildNodes[0]);
                            XmlElement successresNotifOtaRS = Notifdoc.CreateElement("OTA_HotelResNotifRS");
                            successresNotifOtaRS.SetAttribute("ResResponseType", "Committed");
                            successresNotifOtaRS.SetAttribute("EchoToken", crTknNo);
                            successresNotifOtaRS.SetAttribute("TimeStamp", crTimeSpan);
                            successresNotifOtaRS.SetAttribute("Target", "Production");
                            successresNotifOtaRS.SetAttribute("Version", "1.000");
                            Notifdoc.AppendChild(successresNotifOtaRS);

                            XmlElement success = Notifdoc.CreateElement("Success");
                            successresNotifOtaRS.AppendChild(success);

                            XmlElement HotelReservations = Notifdoc.CreateElement("HotelReservations");
                            successresNotifOtaRS.AppendChild(HotelReservations);

                            XmlElement HotelReservation = Notifdoc.CreateElement("HotelReservation");
                            HotelReservations.AppendChild(HotelReservation);

                            XmlElement ResGlobalInfo = Notifdoc.CreateElement("ResGlobalInfo");
                            HotelReservation.AppendChild(ResGlobalInfo);

                            XmlElement HotelReservationIDs = Notifdoc.CreateElement("HotelReservationIDs");
                            ResGlobalInfo.AppendChild(HotelReservationIDs);

                            // Two HotelReservationID entries are returned: type 8 carries the
                            // channel's criHResId, and type 3 carries the new reservation number.
                            // For example, newRes 12345 gives ResID_Value="12345".
                            XmlElement HotelReservationID = Notifdoc.CreateElement("HotelReservationID");
                            HotelReservationID.SetAttribute("ResID_Type", "8");
                            HotelReservationID.SetAttribute("ResID_Value", criHResId);
                            HotelReservationIDs.AppendChild(HotelReservationID);


                            HotelReservationID = Notifdoc.CreateElement("HotelReservationID");
                            HotelReservationID.SetAttribute("ResID_Type", "3");
                            HotelReservationID.SetAttribute("ResID_Value", newRes.ToString());
                            HotelReservationIDs.AppendChild(HotelReservationID);

                            crResult = Notifdoc.InnerXml.ToString();

                            // wsPmrno is not assigned in this method, so PMSRNO returns whatever
                            // the class member holds after CREATECRRES.
                            PMSRNO = wsPmrno;
                            return true;
                        }
                        catch (System.TimeoutException ex)
                        {
                            objDb.wsCloseConnection(false, true);

                            crResult = "Timeout Expired";
                            SubRef = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                            crResult = SubRef.InnerXml.ToString();
                            try
                            {
                                CommonFunction.ClsDataBaseLog objDbL = new CommonFunction.ClsDataBaseLog();
                                objDbL.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                            }
                            catch (Exception ex1) { }
                            PMSRNO = 0;

                            return false;
                        }
                        catch (Exception ex)
                        {
                            objDb.wsCloseConnection(false, true);

                            crResult = "The booking will be processed again...";
                            SubRef = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                            crResult = SubRef.InnerXml.ToString();
                            try
                            {
                                CommonFunction.ClsDataBaseLog objDbL = new CommonFunction.ClsDataBaseLog();
                                objDbL.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                            }
                            catch (Exception ex1) { }
                            PMSRNO = 0;

                            return false;
                        }
                    }
                    else
                    {
                        crResult = "Travel Agent Block Not Available";
                        objDb.wsCloseConnection(false, true);

                        SubRef = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                        crResult = SubRef.InnerXml.ToString();
                        try
                        {
                            CommonFunction.ClsDataBaseLog objDbL = new CommonFunction.ClsDataBaseLog();
                            objDbL.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                        }
                        catch (Exception ex) { }
                        PMSRNO = 0;

                        return false;
                    }

                }
                else
                {
                    crResult = "Travel Agent Block Not Defined";
                    objDb.wsCloseConnection(false, true);

                    SubRef = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                    crResult = SubRef.InnerXml.ToString();
                    try
                    {
                        CommonFunction.ClsDataBaseLog objDbL = new CommonFunction.ClsDataBaseLog();
                        objDbL.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception ex) { }
                    PMSRNO = 0;

                    return false;
                }
            }
            catch (System.TimeoutException ex)
            {
                objDb.wsCloseConnection(false, true);

                crResult = "Timeout Expired";
                SubRef = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                crResult = SubRef.InnerXml.ToString();
                try
                {
                    CommonFunction.ClsDataBaseLog objDbL = new CommonFunction.ClsDataBaseLog();
                    objDbL.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex1) { }
                PMSRNO = 0;

                return false;
            }
            catch (System.Exception ex)
            {

                // The checks run against ex.ToString(), which includes the stack trace and any
                // inner exceptions, so text anywhere in that chain can match. The first five
                // comparisons are case-sensitive and the rest compare upper-cased text. The first
                // match wins, and anything unmatched becomes "Reservation Error".
                if (ex.ToString().Contains("Block Rooms not available")) crResult = "Block Rooms not available in Travel Agent Block";
                else if (ex.ToString().Contains("ROOMS NOT AVAILABLE")) crResult = "Rooms Not Available";
                else if (ex.ToString().Contains("ERROR: PAX CAN NOT")) crResult = "Pax can not be zero";
                else if (ex.ToString().Contains("Tariff is not available for the selected Rate Type")) crResult = "Tariff is not available for the selected Rate Type";
                else if (ex.ToString().Contains("The request was aborted: The operation has timed out")) crResult = "The operation has timed out";
                else if (ex.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED")) crResult = "PMS PROPERTY CONNECTION FAILED";
                else if (ex.ToString().ToUpper().Contains("TIMEOUT EXPIRED")) crResult = "TIMEOUT EXPIRED";
                else if (ex.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES")) crResult = "DEADLOCKED ON LOCK RESOURCES";
                else if (ex.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED")) crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                else if (ex.ToString().Contains("The process cannot access the file")) crResult = "Reservation Error";
                else crResult = "Reservation Error";
                // Only the mapped text reaches the client inside the error document, while the raw
                // exception message is written to the database log.
                SubRef = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                crResult = SubRef.InnerXml.ToString();
                try
                {
                    CommonFunction.ClsDataBaseLog objDbL = new CommonFunction.ClsDataBaseLog();
                    objDbL.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex1) { }
                PMSRNO = 0;

                return false;
            }
        }

        /// <summary>
        /// Returns true when at least one FO_RESERVE row for the company has O_NM equal to UniqId
        /// and RESERVE_STATUS 5. Both arguments are trimmed, and the query replaces cmdTran's text
        /// and parameters, so a caller must set them again afterwards.
        /// </summary>
        private bool fnCheckInSts(SqlCommand cmdTran, string CmpId, string UniqId)
        {
            bool bln_ret = false;
            crSql = "SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID=@pCompanyId AND O_NM=@pUniqId AND RESERVE_STATUS IN(5)";

            cmdTran.CommandText = crSql;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@pCompanyId", CmpId.Trim());
            cmdTran.Parameters.AddWithValue("@pUniqId", UniqId.Trim());
            SqlDataReader sqlr = cmdTran.ExecuteReader();
            DataTable dtrst = new DataTable();
            dtrst.Load(sqlr);
            cmdTran.Parameters.Clear();
            if (dtrst.Rows.Count > 0)
            {
                bln_ret = true;
            }
            return bln_ret;
        }


    }
}
