/*
 * Performs a front-office room check-in for a reservation and reports the outcome either as an XML
 * WINHMS response, when ReqTy is "0", or as JSON serialized from HtCHKIn. fnFoCheckin first reads
 * control flags. For C, PC and SC requests it then runs a chain of checks on dates, blocks,
 * concurrent check-ins, room status and allotment; other requests only decide sharing and check
 * block alerts. The first failing check returns at once with RETVAL 0. When the checks pass,
 * prcCheckInReserve writes the check-in inside one SQL transaction, and fnFoCheckin reads the new
 * row back to report the registration number and guest details. Both methods use the class field
 * sqlconn, which each query opens and closes, so it is closed again before prcCheckInReserve opens
 * it for its transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Data.Common;
using System.Runtime.InteropServices;
using Newtonsoft.Json;


namespace CommonFunction
{
    public partial class ClsCheckin
    {
        /// <summary>
        /// Takes all of its inputs from class fields (ReqTy, ReqFrm, RoomNo, Block_No, the dates,
        /// times and counts) and returns the XML or JSON text. ALERTIND tells the caller which kind
        /// of check failed: 1 for mandatory values, 2 for allotment with BLKDTLS, 3 for a room
        /// block alert with RMBLKDETAILS, and empty otherwise.
        /// </summary>
        public string fnFoCheckin()
        {
            string vOutput = "";
            int intHskInv = 0;
            bool blnShr = false, blnSharer = false;
            string vSql = "";
            string vMsg = "";
            long vReg = 0;
            string vCurDt = "", vAccDt = "";
            string chkinYN = "";
            int vGg = 0, vCc = 0, vda = 0;
            string vCompanyId = compId;
            // A new connection object is stored in the shared sqlconn on each call. Every query
            // below opens it and closes it around a single fill, and prcCheckInReserve reopens the
            // same field for its transaction.
            sqlconn = new SqlConnection(cmnConString);
            if (ReqTy == "0")
            {
                // Sxdoc is a reused field, so RemoveAll drops any earlier response before the
                // skeleton WINHMS > HEAD > RETMSG is built. Every ERRMSG, RETVAL and similar
                // element below goes into RETMSG through eSingleH.
                Sxdoc.RemoveAll();
                XmlNode SxRootNode = Sxdoc.DocumentElement;
                // After RemoveAll the node list is empty, so ChildNodes[0] is null, and
                // InsertBefore with a null reference node appends. The declaration therefore
                // becomes the first node.
                Sxdoc.InsertBefore(Sxdoc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8' standalone = 'yes'"), Sxdoc.ChildNodes[0]);

                SxFoGst = Sxdoc.CreateElement("WINHMS");
                SxFoGst.SetAttribute("MESSAGETYPE", "RESPONSE");
                Sxdoc.AppendChild(SxFoGst);

                eWinHms = Sxdoc.CreateElement("HEAD");
                SxFoGst.AppendChild(eWinHms);

                eSingleH = Sxdoc.CreateElement("RETMSG");
                eWinHms.AppendChild(eSingleH);
            }
            else
            {

            }

            // CUR_DT becomes the account date in mm/dd/yyyy form (style 101). U19_IND feeds vda
            // for the room-status bypass, and F24_ind feeds chkinYN for the inventory posting at
            // the end. With no FO_CONTROL row, vda stays 0 and the other two stay empty.
            vSql = "SELECT CONVERT(VARCHAR,CUR_DT,101) AS ACCDT,U19_IND,F24_ind FROM FO_CONTROL WHERE COMPANY_ID = @CompId";
            DataTable dtData = new DataTable();
            sqlconn.Open();
            sda = new SqlDataAdapter(vSql, sqlconn);
            sda.SelectCommand.Parameters.AddWithValue("@CompId", compId ?? "");
            sda.Fill(dtData);
            sqlconn.Close();
            if (dtData != null && dtData.Rows.Count > 0)
            {
                vAccDt = dtData.Rows[0]["ACCDT"].ToString().Trim();
                if (dtData.Rows[0]["U19_IND"].ToString().Trim() != "")
                    vda = Convert.ToInt32(dtData.Rows[0]["U19_IND"].ToString().Trim());
                if (dtData.Rows[0]["F24_ind"].ToString().Trim() != "")
                    chkinYN = dtData.Rows[0]["F24_ind"].ToString().Trim();
            }


            // Only C, PC and SC requests get the full validation. Other values take the shorter
            // room-status and block-alert path below; WC and WCN skip the block alert.
            if (ReqFrm == "C" || ReqFrm == "PC" || ReqFrm == "SC")
            {
                // fncheckmandatorcheckin leaves vMsg empty when all required check-in values are
                // present. Any text it sets makes this the one rejection reported with ALERTIND 1.
                fncheckmandatorcheckin(FrmDt, vArrTm, ToDt, vDepTm, RoomNo, Room_Ty_Id, compId, ref vMsg);
                if (vMsg != "")
                {
                    if (ReqTy == "0")
                    {
                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("ERRMSG");
                        eSingleV.InnerText = vMsg;
                        eSingleH.AppendChild(eSingleV);

                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("RETVAL");
                        eSingleV.InnerText = "0";
                        eSingleH.AppendChild(eSingleV);

                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("ALERTIND");
                        eSingleV.InnerText = "1";
                        eSingleH.AppendChild(eSingleV);

                        return Sxdoc.InnerXml.ToString().Trim();
                    }
                    else
                    {
                        HtCHKIn.Add("ERRMSG", vMsg);
                        HtCHKIn.Add("RETVAL", "0");
                        HtCHKIn.Add("ALERTIND", "1");

                        vOutput = JsonConvert.SerializeObject(HtCHKIn);
                        return vOutput;
                    }
                }
                // The time expression is spliced in twice. It is getdate() when glbalTm is blank;
                // otherwise it is the server time shifted to the offset in @GlbalTm, a
                // SWITCHOFFSET value such as +05:30. CURDTTM joins the style 101 date to the first
                // eight characters of style 108, giving mm/dd/yyyy hh:mi:ss. That value is later
                // stored as Update_Dt.
                vSql = "select ISNULL(GG_IND,0) AS GG_IND,ISNULL(CC_IND,0) AS CC_IND, Convert(varchar,"+ (glbalTm.Trim()=="" ? "getdate()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm)")+ ",101) + ' ' +LEFT(Convert(varchar,"+ (glbalTm.Trim() == "" ? "getdate()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm)") + ",108),8) AS CURDTTM from fo_cont where company_id = @CompId";
                DataTable dtGlobal = new DataTable();
                sqlconn.Open();
                sda = new SqlDataAdapter(vSql, sqlconn);
                // @GlbalTm is added even for the getdate() form, where the query never refers to
                // it.
                sda.SelectCommand.Parameters.AddWithValue("@GlbalTm", glbalTm.Trim());
                sda.SelectCommand.Parameters.AddWithValue("@CompId", vCompanyId ?? "");
                sda.Fill(dtGlobal);
                sqlconn.Close();

                // Without a fo_cont row, vGg and vCc stay 0, so both the arrival-date guard and
                // the room-position check below are skipped.
                if (dtGlobal != null && dtGlobal.Rows.Count > 0)
                {
                    vGg = Convert.ToInt32(dtGlobal.Rows[0]["GG_IND"].ToString().Trim());
                    vCc = Convert.ToInt32(dtGlobal.Rows[0]["CC_IND"].ToString().Trim());
                    vCurDt = dtGlobal.Rows[0]["CURDTTM"].ToString().Trim();
                }

                // CC_IND 1 turns on a guard that the arrival date is not later than the account
                // date.
                if (vCc == 1)
                {
                    // DATEDIFF counts days from the account date to the arrival. An arrival two
                    // days after the account date gives 2 and is rejected; the same day gives 0
                    // and passes, as does any earlier day.
                    vSql = "SELECT DATEDIFF(\"d\",@AccDt,@FrmDt) AS DIFFDATE";
                    DataTable dtDIFF = new DataTable();
                    sqlconn.Open();
                    sda = new SqlDataAdapter(vSql, sqlconn);
                    sda.SelectCommand.Parameters.AddWithValue("@AccDt", vAccDt);
                    sda.SelectCommand.Parameters.AddWithValue("@FrmDt", FrmDt ?? "");
                    sda.Fill(dtDIFF);
                    sqlconn.Close();
                    double vDfdt = 0;
                    if (dtDIFF != null && dtDIFF.Rows.Count > 0)
                    {
                        if (dtDIFF != null && dtDIFF.Rows.Count > 0)
                        {
                            // A NULL result reads as an empty string and is treated as 0, so the
                            // guard passes.
                            if (dtDIFF.Rows[0]["DIFFDATE"].ToString().Trim() != "")
                                vDfdt = Convert.ToDouble(dtDIFF.Rows[0]["DIFFDATE"].ToString().Trim());
                            else
                                vDfdt = 0;
                        }
                    }

                    if (vDfdt > 0)
                    {
                        // This rejection, like every later one except the allotment and
                        // block-alert cases, goes out with an empty ALERTIND.
                        vMsg = "Arrival Date greater than Account Date. First change arrival date in Amend Reservation.";
                        if (ReqTy == "0")
                        {
                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("ERRMSG");
                            eSingleV.InnerText = vMsg;
                            eSingleH.AppendChild(eSingleV);

                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("RETVAL");
                            eSingleV.InnerText = "0";
                            eSingleH.AppendChild(eSingleV);

                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("ALERTIND");
                            eSingleV.InnerText = "";
                            eSingleH.AppendChild(eSingleV);

                            return Sxdoc.InnerXml.ToString().Trim();
                        }
                        else
                        {
                            HtCHKIn.Add("ERRMSG", vMsg);
                            HtCHKIn.Add("RETVAL", "0");
                            HtCHKIn.Add("ALERTIND", "");

                            vOutput = JsonConvert.SerializeObject(HtCHKIn);
                            return vOutput;
                        }
                    }
                }
                // GG_IND 1 checks that the chosen room is not held by another position on the
                // departure date. The query runs only when Block_No is set. Otherwise dtData1
                // stays an empty table and the check passes.
                if (vGg == 1)
                {
                    DataTable dtData1 = new DataTable();
                    if (Block_No != "")
                    {
                        // Counts FO_ROOM_POS rows for this room on the departure date that start
                        // at or before the departure time and have status M or R, or status G
                        // under a different block. Times are compared with a dot, so a departure
                        // of 14:30 is sent as 14.30.
                        vSql = "SELECT COUNT(*) As TotCnt FROM FO_ROOM_POS WHERE COMPANY_ID = @CompId AND STATUS_DT = @ToDt AND START_TM   <= @DepTm AND  (STATUS_IND IN ('M', 'R') or (STATUS_IND = 'G' and REG_BLOCK_NO <> @BlockNo)) and ROOM_RESERVE_NO = @RoomNo";
                        sqlconn.Open();
                        sda = new SqlDataAdapter(vSql, sqlconn);
                        sda.SelectCommand.Parameters.AddWithValue("@CompId", vCompanyId.Trim());
                        sda.SelectCommand.Parameters.AddWithValue("@ToDt", ToDt ?? "");
                        sda.SelectCommand.Parameters.AddWithValue("@DepTm", vDepTm.Replace(":", "."));
                        sda.SelectCommand.Parameters.AddWithValue("@BlockNo", Block_No ?? "");
                        sda.SelectCommand.Parameters.AddWithValue("@RoomNo", RoomNo ?? "");
                        sda.Fill(dtData1);
                        sqlconn.Close();
                    }

                    if (dtData1 != null && dtData1.Rows.Count > 0)
                    {
                        if (dtData1.Rows[0]["TotCnt"].ToString().Trim() != "")
                        {
                            // Any count other than zero rejects the room.
                            if (Convert.ToInt64(dtData1.Rows[0]["TotCnt"].ToString().Trim()) != 0)
                            {
                                vMsg = "Room is blocked. Select another Room.";
                                if (ReqTy == "0")
                                {
                                    eSingleV = null;
                                    eSingleV = Sxdoc.CreateElement("ERRMSG");
                                    eSingleV.InnerText = vMsg;
                                    eSingleH.AppendChild(eSingleV);

                                    eSingleV = null;
                                    eSingleV = Sxdoc.CreateElement("RETVAL");
                                    eSingleV.InnerText = "0";
                                    eSingleH.AppendChild(eSingleV);

                                    eSingleV = null;
                                    eSingleV = Sxdoc.CreateElement("ALERTIND");
                                    eSingleV.InnerText = "";
                                    eSingleH.AppendChild(eSingleV);

                                    return Sxdoc.InnerXml.ToString().Trim();
                                }
                                else
                                {
                                    HtCHKIn.Add("ERRMSG", vMsg);
                                    HtCHKIn.Add("RETVAL", "0");
                                    HtCHKIn.Add("ALERTIND", "");

                                    vOutput = JsonConvert.SerializeObject(HtCHKIn);
                                    return vOutput;
                                }
                            }
                        }
                    }
                }

                // When there is a reservation number and a block is given without a room, the
                // block is released before the room check.
                if (vResvNo != "")
                {
                    if (Block_No != "" && RoomNo == "")
                    {
                        // The block is looked up first, so the status update below runs only for
                        // an existing FO_ROOM_BLOCK row.
                        vSql = "Select Block_Status, Update_By, Update_Dt From FO_ROOM_BLOCK Where Company_Id = @CompId And Block_Sno = @BlockNo";
                        DataTable dtChk = new DataTable();
                        sqlconn.Open();
                        sda = new SqlDataAdapter(vSql, sqlconn);
                        sda.SelectCommand.Parameters.AddWithValue("@CompId", vCompanyId.Trim());
                        sda.SelectCommand.Parameters.AddWithValue("@BlockNo", Block_No ?? "");
                        sda.Fill(dtChk);
                        sqlconn.Close();
                        if (dtChk != null && dtChk.Rows.Count > 0)
                        {
                            // Sets Block_Status to 9 with a fixed narration and stamps the user
                            // and vCurDt. vCurDt is empty when no fo_cont row was read.
                            vSql = "update FO_ROOM_BLOCK set Block_Status = 9,Narration ='WEB SERVICE - RESERVAION CHECKIN', Update_By = @UserId, Update_Dt = @UpdateDt Where Company_Id = @CompId And Block_Sno = @BlockNo";
                            // These writes run on their own, outside the transaction in
                            // prcCheckInReserve, so a later rejection in this method leaves them
                            // in place.
                            var cmd = new SqlCommand();
                            sqlconn.Open();
                            cmd.Connection = sqlconn;
                            cmd.CommandText = vSql;
                            cmd.Parameters.AddWithValue("@UserId", USERID ?? "");
                            cmd.Parameters.AddWithValue("@UpdateDt", vCurDt);
                            cmd.Parameters.AddWithValue("@CompId", vCompanyId.Trim());
                            cmd.Parameters.AddWithValue("@BlockNo", Block_No ?? "");
                            int vRet = cmd.ExecuteNonQuery();
                            sqlconn.Close();
                        }

                        // Removes the block's FO_ROOM_POS rows with TRN_IND 4, whether or not the
                        // FO_ROOM_BLOCK row was found.
                        vSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @CompId AND  REG_BLOCK_NO = @BlockNo AND TRN_IND = 4";
                        var cmd1 = new SqlCommand();
                        sqlconn.Open();
                        cmd1.Connection = sqlconn;
                        cmd1.CommandText = vSql;
                        cmd1.Parameters.AddWithValue("@CompId", vCompanyId.Trim());
                        cmd1.Parameters.AddWithValue("@BlockNo", Block_No ?? "");
                        int vRet1 = cmd1.ExecuteNonQuery();
                        sqlconn.Close();
                        // With RoomNo cleared here, the room check that follows returns Pl. Select
                        // Room for this request.
                        RoomNo = "";
                        Block_No = "";
                    }
                    else if (Block_No != "" && RoomNo != "")
                    {
                        vSql = "Select Count(*) as TotCnt From FO_ROOM_BLOCK Where Company_Id = @CompId And Block_Sno = @BlockNo And Block_Status = 1";
                        DataTable dtData2 = new DataTable();
                        sqlconn.Open();
                        sda = new SqlDataAdapter(vSql, sqlconn);
                        sda.SelectCommand.Parameters.AddWithValue("@CompId", vCompanyId.Trim());
                        sda.SelectCommand.Parameters.AddWithValue("@BlockNo", Block_No ?? "");
                        sda.Fill(dtData2);
                        sqlconn.Close();
                        if (dtData2 != null && dtData2.Rows.Count > 0)
                        {
                            if (dtData2.Rows[0]["TotCnt"].ToString().Trim() == "0")
                            {
                            }
                        }
                    }
                }

                // An empty RoomNo stops the check-in here. It may come empty from the request or
                // be cleared by the block release above.
                if (RoomNo == "")
                {
                    vMsg = "Pl. Select Room";
                    if (ReqTy == "0")
                    {
                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("ERRMSG");
                        eSingleV.InnerText = vMsg;
                        eSingleH.AppendChild(eSingleV);

                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("RETVAL");
                        eSingleV.InnerText = "0";
                        eSingleH.AppendChild(eSingleV);

                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("ALERTIND");
                        eSingleV.InnerText = "";
                        eSingleH.AppendChild(eSingleV);

                        return Sxdoc.InnerXml.ToString().Trim();
                    }
                    else
                    {
                        HtCHKIn.Add("ERRMSG", vMsg);
                        HtCHKIn.Add("RETVAL", "0");
                        HtCHKIn.Add("ALERTIND", "");


                        vOutput = JsonConvert.SerializeObject(HtCHKIn);
                        return vOutput;
                    }
                }

                // Guards against a check-in made meanwhile by another user. The caller sends the
                // CHECK_IN_RMS and CHECK_IN_PAX values it loaded, in vChkInRooms and vChkInPax.
                vSql = "SELECT ISNULL(CHECK_IN_RMS,0) AS CHECK_IN_RMS,ISNULL(CHECK_IN_PAX,0) AS CHECK_IN_PAX FROM FO_RESERVE WHERE COMPANY_ID =@CompId AND RESERVE_NO =@ResvNo";
                DataTable dtChkin = new DataTable();
                sqlconn.Open();
                sda = new SqlDataAdapter(vSql, sqlconn);
                sda.SelectCommand.Parameters.AddWithValue("@CompId", compId ?? "");
                sda.SelectCommand.Parameters.AddWithValue("@ResvNo", vResvNo ?? "");
                sda.Fill(dtChkin);
                sqlconn.Close();
                if (dtChkin != null && dtChkin.Rows.Count > 0)
                {
                    // Both counts are compared as trimmed text. If the caller loaded 1 and 2 but
                    // the row now holds 2 and 3, the request is refused. DataTable column lookup
                    // falls back to a case-insensitive match, so Check_In_Rms finds CHECK_IN_RMS.
                    // Without a reservation row, the guard is skipped.
                    if (dtChkin.Rows[0]["Check_In_Rms"].ToString().Trim() != vChkInRooms || dtChkin.Rows[0]["Check_In_Pax"].ToString().Trim() != vChkInPax)
                    {
                        vMsg = "Checkin already made by another user. Please exit screen and reload checkin.";
                        if (ReqTy == "0")
                        {
                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("ERRMSG");
                            eSingleV.InnerText = vMsg;
                            eSingleH.AppendChild(eSingleV);

                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("RETVAL");
                            eSingleV.InnerText = "0";
                            eSingleH.AppendChild(eSingleV);

                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("ALERTIND");
                            eSingleV.InnerText = "";
                            eSingleH.AppendChild(eSingleV);

                            return Sxdoc.InnerXml.ToString().Trim();
                        }
                        else
                        {
                            HtCHKIn.Add("ERRMSG", vMsg);
                            HtCHKIn.Add("RETVAL", "0");
                            HtCHKIn.Add("ALERTIND", "");


                            vOutput = JsonConvert.SerializeObject(HtCHKIn);
                            return vOutput;
                        }
                    }
                }

                // Today's date in mm/dd/yyyy form, on the server clock or shifted by glbalTm as
                // above. vSql is chosen here and run just below.
                if (glbalTm.Trim() == "")
                    vSql = "SELECT CONVERT(VARCHAR,GETDATE(),101) AS CURDT";
                else
                    vSql = "SELECT CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm),101) AS CURDT";

            DataTable dtCurDt = new DataTable();
            string vCurDate = "";
            sqlconn.Open();
            sda = new SqlDataAdapter(vSql, sqlconn);
            sda.SelectCommand.Parameters.AddWithValue("@GlbalTm", glbalTm.Trim());
            sda.Fill(dtCurDt);
            sqlconn.Close();
            if (dtCurDt != null && dtCurDt.Rows.Count > 0)
            {
                vCurDate = dtCurDt.Rows[0]["CURDT"].ToString().Trim();
            }

            // MNDAY is the day before today in the same form. It is used as the lower bound for a
            // block's end date.
            vSql = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY,-1,@CurDate),101) AS MNDAY ";
            string vMnday = "";
            DataTable dtMnday = new DataTable();
            sqlconn.Open();
            sda = new SqlDataAdapter(vSql, sqlconn);
            sda.SelectCommand.Parameters.AddWithValue("@CurDate", vCurDate);
            sda.Fill(dtMnday);
            sqlconn.Close();
            if (dtMnday != null && dtMnday.Rows.Count > 0)
            {
                vMnday = dtMnday.Rows[0]["MNDAY"].ToString().Trim();
            }

            // Counts this room's FO_ROOM_BLOCK rows of type R or M with status 1 or 2 that began
            // on or before today and either ended on a day before today, from yesterday on, or end
            // today before the departure time. For a departure of 12:00, a block ending today at
            // 10.00 counts and one ending at 15.00 does not.
            vSql = "SELECT COUNT(*) AS TOTRMBLK FROM FO_ROOM_BLOCK WHERE COMPANY_ID = @CompId AND ROOM_NO = @RoomNo AND (BLOCK_TY_ID = 'R' OR BLOCK_TY_ID = 'M') AND (BLOCK_STATUS = 1 OR  BLOCK_STATUS = 2) AND TO_DT >= @Mnday AND FROM_DT <= @CurDate AND (TO_DT   < @CurDate Or (TO_DT = @CurDate AND TO_TM < @DepTm ))";

            DataTable dtRBlock = new DataTable();
            sqlconn.Open();
            sda = new SqlDataAdapter(vSql, sqlconn);
            sda.SelectCommand.Parameters.AddWithValue("@CompId", compId ?? "");
            sda.SelectCommand.Parameters.AddWithValue("@RoomNo", RoomNo ?? "");
            sda.SelectCommand.Parameters.AddWithValue("@Mnday", vMnday);
            sda.SelectCommand.Parameters.AddWithValue("@CurDate", vCurDate);
            sda.SelectCommand.Parameters.AddWithValue("@DepTm", vDepTm.Replace(":", "."));
            sda.Fill(dtRBlock);
            sqlconn.Close();
            if (dtRBlock != null && dtRBlock.Rows.Count > 0)
            {
                // Any count other than 0 rejects the room.
                if (dtRBlock.Rows[0]["TOTRMBLK"].ToString().Trim() != "0")
                {
                    vMsg = "Check-In Room is blocked. Pls Select another Room.";
                    if (ReqTy == "0")
                    {
                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("ERRMSG");
                        eSingleV.InnerText = vMsg;
                        eSingleH.AppendChild(eSingleV);

                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("RETVAL");
                        eSingleV.InnerText = "0";
                        eSingleH.AppendChild(eSingleV);

                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("ALERTIND");
                        eSingleV.InnerText = "";
                        eSingleH.AppendChild(eSingleV);

                        return Sxdoc.InnerXml.ToString().Trim();
                    }
                    else
                    {
                        HtCHKIn.Add("ERRMSG", vMsg);
                        HtCHKIn.Add("RETVAL", "0");
                        HtCHKIn.Add("ALERTIND", "");


                        vOutput = JsonConvert.SerializeObject(HtCHKIn);
                        return vOutput;
                    }
                }
            }

            //Room Vacant Check Starts Here..
            string vRmSt = "";
            // The current user's A1_Ind in AAFO0M0717 sets blnSharer; without a row it stays
            // false. It works together with vda below and is also passed on to prcCheckInReserve.
            vSql = "Select A1_Ind from AAFO0M0717 Where Company_Id = @CompId and Us_Id=@UserId";
            DataTable dtChkA1 = new DataTable();
            sqlconn.Open();
            sda = new SqlDataAdapter(vSql, sqlconn);
            sda.SelectCommand.Parameters.AddWithValue("@CompId", vCompanyId.Trim());
            sda.SelectCommand.Parameters.AddWithValue("@UserId", USERID ?? "");
            sda.Fill(dtChkA1);
            sqlconn.Close();
            if (dtChkA1 != null && dtChkA1.Rows.Count > 0)
            {
                if (dtChkA1.Rows[0]["A1_Ind"].ToString().Trim() == "1")
                    blnSharer = true;
                else
                    blnSharer = false;
            }



            // H_Ind is passed on to prcCheckInReserve as intHskInv. A room missing from FO_ROOM is
            // reported as not vacant.
            vSql = "Select Room_Status_Ind,H_Ind From FO_ROOM Where Company_Id = @CompId And Room_No = @RoomNo";
            DataTable dtRS = new DataTable();
            sqlconn.Open();
            sda = new SqlDataAdapter(vSql, sqlconn);
            sda.SelectCommand.Parameters.AddWithValue("@CompId", compId ?? "");
            sda.SelectCommand.Parameters.AddWithValue("@RoomNo", RoomNo ?? "");
            sda.Fill(dtRS);
            sqlconn.Close();
            if (dtRS != null && dtRS.Rows.Count > 0)
            {
                vRmSt = dtRS.Rows[0]["Room_Status_Ind"].ToString().Trim();
                if (dtRS.Rows[0]["H_Ind"].ToString().Trim() != "")
                    intHskInv = Convert.ToInt32(dtRS.Rows[0]["H_Ind"].ToString().Trim());
            }
            else
            {
                vMsg = "Room not vacant. Again reselect";
                if (ReqTy == "0")
                {
                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("ERRMSG");
                    eSingleV.InnerText = vMsg;
                    eSingleH.AppendChild(eSingleV);

                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("RETVAL");
                    eSingleV.InnerText = "0";
                    eSingleH.AppendChild(eSingleV);

                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("ALERTIND");
                    eSingleV.InnerText = "";
                    eSingleH.AppendChild(eSingleV);

                    return Sxdoc.InnerXml.ToString().Trim();
                }
                else
                {
                    HtCHKIn.Add("ERRMSG", vMsg);
                    HtCHKIn.Add("RETVAL", "0");
                    HtCHKIn.Add("ALERTIND", "");

                    vOutput = JsonConvert.SerializeObject(HtCHKIn);
                    return vOutput;
                }
            }

            // Joining an occupied room as a sharer (Sharer Y) skips the vacancy test. It also
            // keeps the room's existing registration in prcCheckInReserve.
            if (vRmSt == "O" && Sharer == "Y")
            {
                blnShr = true;
            }
            else
            {
                blnShr = false;

                // With U19_IND 1 and the user's A1_Ind 1, any room status is accepted. Otherwise
                // only status V passes.
                if (vda == 1 && blnSharer)
                {

                }
                else
                {
                    if (vRmSt != "V")
                    {
                        // Known codes are spelled out for the message, so D gives Blocked Room is
                        // Dirty. Select Another Room. Any other code appears in the message as it
                        // is.
                        if (vRmSt == "O")
                            vRmSt = "Occupied";
                        else
                            if (vRmSt == "D")
                            vRmSt = "Dirty";
                        else
                            if (vRmSt == "B")
                            vRmSt = "Blocked";

                        vMsg = "Blocked Room is " + vRmSt + ". Select Another Room.";
                        if (ReqTy == "0")
                        {
                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("ERRMSG");
                            eSingleV.InnerText = vMsg;
                            eSingleH.AppendChild(eSingleV);

                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("RETVAL");
                            eSingleV.InnerText = "0";
                            eSingleH.AppendChild(eSingleV);

                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("ALERTIND");
                            eSingleV.InnerText = "";
                            eSingleH.AppendChild(eSingleV);

                            return Sxdoc.InnerXml.ToString().Trim();
                        }
                        else
                        {
                            HtCHKIn.Add("ERRMSG", vMsg);
                            HtCHKIn.Add("RETVAL", "0");
                            HtCHKIn.Add("ALERTIND", "");

                            vOutput = JsonConvert.SerializeObject(HtCHKIn);
                            return vOutput;
                        }
                    }
                }

            }
            //Room Vacant Check Stops Here.

            //Allotment Room Restriction Check
            string outBlockDt = "";
            // fnAllotmentChk returns false with vMsg and the block details in outBlockDt. Both are
            // reported with ALERTIND 2, and the details go in a BLKDTLS element.
            if (fnAllotmentChk(Room_Ty_Id, Rooms, RoomNo, Block_No, FrmDt, ToDt, Sharer, ResSts, ref outBlockDt, compId, ref vMsg) == false)
            {
                if (ReqTy == "0")
                {
                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("ERRMSG");
                    eSingleV.InnerText = vMsg;
                    eSingleH.AppendChild(eSingleV);

                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("RETVAL");
                    eSingleV.InnerText = "0";
                    eSingleH.AppendChild(eSingleV);

                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("ALERTIND");
                    eSingleV.InnerText = "2";
                    eSingleH.AppendChild(eSingleV);

                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("BLKDTLS");
                    eSingleV.InnerText = outBlockDt;
                    eSingleH.AppendChild(eSingleV);

                    return Sxdoc.InnerXml.ToString().Trim();
                }
                else
                {
                    HtCHKIn.Add("ERRMSG", vMsg);
                    HtCHKIn.Add("RETVAL", "0");
                    HtCHKIn.Add("ALERTIND", "2");
                    HtCHKIn.Add("BLKDTLS", outBlockDt);

                    vOutput = JsonConvert.SerializeObject(HtCHKIn);
                    return vOutput;
                }
            }
            

            }
            else
            {
                // Requests other than C, PC and SC read only the room status to decide sharing. A
                // room missing from FO_ROOM gives an empty status and is treated as not shared.
                vSql = "Select Room_Status_Ind From FO_ROOM Where Company_Id = @CompId And Room_No = @RoomNo";
                DataTable dtRS = new DataTable();
                sqlconn.Open();
                sda = new SqlDataAdapter(vSql, sqlconn);
                sda.SelectCommand.Parameters.AddWithValue("@CompId", compId ?? "");
                sda.SelectCommand.Parameters.AddWithValue("@RoomNo", RoomNo ?? "");
                sda.Fill(dtRS);
                sqlconn.Close();
                String vRoomStat = "";
                if (dtRS != null && dtRS.Rows.Count > 0)
                {
                    vRoomStat = dtRS.Rows[0]["Room_Status_Ind"].ToString().Trim();
                }

                if (vRoomStat == "O" && Sharer == "Y")
                {
                    blnShr = true;
                }
                else
                {
                    blnShr = false;
                }

                if (!blnShr && ReqFrm != "WC" && ReqFrm != "WCN")
                {
                    DataTable dtBlk = new DataTable();
                    // This runs only for a non-sharing check-in other than WC and WCN. Every
                    // returned row is reported under ALERTIND 3, as one RMBLKDETAILS element per
                    // row with one child per column.
                    dtBlk = chkRoomBlockAlert(Room_Ty_Id, RoomNo, FrmDt, vArrTm, ToDt, vDepTm, Block_No, compId);
                    // vMsg is still empty on this path, so ERRMSG goes out empty. The caller has
                    // to rely on ALERTIND 3 and the block rows.
                    if (dtBlk != null && dtBlk.Rows.Count > 0)
                    {
                        if (ReqTy == "0")
                        {
                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("ERRMSG");
                            eSingleV.InnerText = vMsg;
                            eSingleH.AppendChild(eSingleV);

                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("RETVAL");
                            eSingleV.InnerText = "0";
                            eSingleH.AppendChild(eSingleV);

                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("ALERTIND");
                            eSingleV.InnerText = "3";
                            eSingleH.AppendChild(eSingleV);

                            for (int iRow = 0; iRow < (dtBlk.Rows.Count); iRow++)
                            {
                                // eSingleH is repointed here, so each RMBLKDETAILS element lands
                                // under HEAD beside RETMSG, not inside it.
                                eSingleH = Sxdoc.CreateElement("RMBLKDETAILS");
                                eWinHms.AppendChild(eSingleH);

                                for (int iCol = 0; iCol < (dtBlk.Columns.Count); iCol++)
                                {
                                    eSingleV = null;
                                    // Column names become element names, so they must be valid XML
                                    // names or CreateElement throws.
                                    eSingleV = Sxdoc.CreateElement(dtBlk.Columns[iCol].ToString().Trim());
                                    eSingleV.InnerText = dtBlk.Rows[iRow][iCol].ToString().Trim();
                                    eSingleH.AppendChild(eSingleV);
                                }//for
                            }//for
                            
                            return Sxdoc.InnerXml.ToString().Trim();
                        }
                        else
                        {
                            HtCHKIn.Add("ERRMSG", vMsg);
                            HtCHKIn.Add("RETVAL", "0");
                            HtCHKIn.Add("ALERTIND", "3");
                            // Json.NET writes the DataTable as an array of row objects keyed by
                            // column name.
                            HtCHKIn.Add("RMBLKDETAILS", dtBlk);

                            vOutput = JsonConvert.SerializeObject(HtCHKIn);
                            return vOutput;
                        }


                    }
                }
            }

            // Every request that passes its checks reaches this call. An empty return means the
            // transaction committed and vReg holds the new registration number.
            string ErrMsg = prcCheckInReserve(ref vReg, FrmDt, ToDt, vArrTm, vDepTm, vResvNo, RoomNo, Room_Ty_Id, vAdult, vChild, GstId,
             Rooms, Sharer, ShrGst, blnShr, ResSts, ReqFrm, USERID, cmnConString, j1_Ind, intHskInv, blnSharer, m_CompId, SysNm,
             DYN1, DYN2, PAXSNO);
            if (ErrMsg == "")
            {
                DataTable outGstNm = new DataTable();
                // Reads back the active (STATUS_IND 1) FO_CHECKIN row for the new registration,
                // with the title from FO_GUEST_INFORM entries of type T. CHECKINDT uses style 103,
                // dd/mm/yyyy. SUBSTRING from position 0 for 6 yields five characters, so 14:35:20
                // becomes 14:35.
                vSql = "SELECT B.GUEST_INFORM_NM AS TIT,A.GUEST1_NM,A.PAX,A.ROOM_NO,CONVERT(VARCHAR,A.AA_DT,103) AS CHECKINDT, SUBSTRING(CONVERT(VARCHAR,A.AA_DT,108),0,6) AS CHECKINTM FROM FO_CHECKIN A LEFT OUTER JOIN FO_GUEST_INFORM B ON A.COMPANY_ID = B.COMPANY_ID AND A.GUEST1_TITLE_ID = B.GUEST_INFORM_ID AND B.GUEST_INFORM_TY_ID = 'T' WHERE A.COMPANY_ID = @CompId AND A.REG_NO = @RegNo AND A.STATUS_IND = 1";
                sqlconn.Open();
                sda = new SqlDataAdapter(vSql, sqlconn);
                sda.SelectCommand.Parameters.AddWithValue("@CompId", vCompanyId ?? "");
                sda.SelectCommand.Parameters.AddWithValue("@RegNo", vReg.ToString());
                sda.Fill(outGstNm);
                sqlconn.Close();
                // The XML success path does not return here. It falls through to the inventory
                // posting and the serialization at the end.
                if (ReqTy == "0")
                {


                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("ERRMSG");
                    eSingleV.InnerText = "";
                    eSingleH.AppendChild(eSingleV);

                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("RETVAL");
                    eSingleV.InnerText = "1";
                    eSingleH.AppendChild(eSingleV);

                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("ALERTIND");
                    eSingleV.InnerText = "";
                    eSingleH.AppendChild(eSingleV);

                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("REGNO");
                    eSingleV.InnerText = vReg.ToString();
                    eSingleH.AppendChild(eSingleV);

                    // The guest details are added only when the row is found; REGNO is sent either
                    // way.
                    if (outGstNm != null && outGstNm.Rows.Count > 0)
                    {
                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("GSTNM");
                        eSingleV.InnerText = outGstNm.Rows[0]["TIT"].ToString().Trim() + " " + outGstNm.Rows[0]["GUEST1_NM"].ToString().Trim();
                        eSingleH.AppendChild(eSingleV);

                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("PAX");
                        eSingleV.InnerText = outGstNm.Rows[0]["PAX"].ToString().Trim();
                        eSingleH.AppendChild(eSingleV);

                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("ROOMNO");
                        eSingleV.InnerText = outGstNm.Rows[0]["ROOM_NO"].ToString().Trim();
                        eSingleH.AppendChild(eSingleV);

                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("CHKINDT");
                        eSingleV.InnerText = outGstNm.Rows[0]["CHECKINDT"].ToString().Trim();
                        eSingleH.AppendChild(eSingleV);

                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("CHKINTM");
                        eSingleV.InnerText = outGstNm.Rows[0]["CHECKINTM"].ToString().Trim();
                        eSingleH.AppendChild(eSingleV);
                    }
                }
                else
                {
                    HtCHKIn.Add("ERRMSG", "");
                    HtCHKIn.Add("RETVAL", "1");
                    HtCHKIn.Add("ALERTIND", "");
                    // REGNO goes into the JSON as a number, whereas the XML carries it as text.
                    HtCHKIn.Add("REGNO", vReg);

                    if (outGstNm != null && outGstNm.Rows.Count > 0)
                    {
                        HtCHKIn.Add("GSTNM", outGstNm.Rows[0]["TIT"].ToString().Trim() + " " + outGstNm.Rows[0]["GUEST1_NM"].ToString().Trim());
                        HtCHKIn.Add("PAX", outGstNm.Rows[0]["PAX"].ToString().Trim());
                        HtCHKIn.Add("ROOMNO", outGstNm.Rows[0]["ROOM_NO"].ToString().Trim());
                        HtCHKIn.Add("CHKINDT", outGstNm.Rows[0]["CHECKINDT"].ToString().Trim());
                        HtCHKIn.Add("CHKINTM", outGstNm.Rows[0]["CHECKINTM"].ToString().Trim());
                    }

                    vOutput = JsonConvert.SerializeObject(HtCHKIn);

                    // The JSON success path returns here, before the inventory posting below is
                    // reached.
                    return vOutput;
                }
            }
            else
            {
                // A failure from prcCheckInReserve carries its error text with an empty REGNO.
                // Both output forms then continue to the posting step below.
                if (ReqTy == "0")
                {
                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("ERRMSG");
                    eSingleV.InnerText = ErrMsg;
                    eSingleH.AppendChild(eSingleV);

                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("RETVAL");
                    eSingleV.InnerText = "0";
                    eSingleH.AppendChild(eSingleV);

                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("ALERTIND");
                    eSingleV.InnerText = "";
                    eSingleH.AppendChild(eSingleV);

                    eSingleV = null;
                    eSingleV = Sxdoc.CreateElement("REGNO");
                    eSingleV.InnerText = "";
                    eSingleH.AppendChild(eSingleV);
                }
                else
                {
                    HtCHKIn.Add("ERRMSG", ErrMsg);
                    HtCHKIn.Add("RETVAL", "0");
                    HtCHKIn.Add("ALERTIND", "");
                    HtCHKIn.Add("REGNO", "");
                    vOutput = JsonConvert.SerializeObject(HtCHKIn);
                }

            }

            //INVENTORY POSTING IF AT CHECKIN GDS PMS LINK IS 2
            if (chkinYN == "2")
            {
                // chkinYN comes from FO_CONTROL.F24_ind, read at the start. The posting runs for
                // whichever outcomes reach this point: XML success and either form of failure from
                // prcCheckInReserve.
                GDSInventory _GDSInventory = new GDSInventory();
                _GDSInventory.fnInventoryPosting(vCompanyId.Trim(), cmnConString, 0);
            }

            // Serializes the XML built along the way. On the JSON path, vOutput was already set
            // above.
            if (ReqTy == "0")
            {
                vOutput = Sxdoc.InnerXml.ToString().Trim();
            }
            return vOutput;
        }

        /// <summary>
        /// Records the check-in in one transaction on the shared scmd: takes the next registration
        /// number (transaction type 'W'), moves the reservation's counters, writes FO_CHECKIN and its
        /// guest lines, copies splits, routing, auto postings, guest items, discounts and the
        /// deposit, and marks the room occupied. Returns "" on success with vReg set, otherwise the
        /// error text, and nothing is kept.
        /// </summary>
        private string prcCheckInReserve(ref long vReg, string FrmDt, string ToDt, string vArrTm, string vDepTm, string vResvNo, string RoomNo,
            string Room_Ty_Id, string vAdult, string vChild, string GstId, string Rooms, string Sharer, string ShrGst, bool blnShr,
            string ResSts, string ReqFrm, string USERID, string cmnConString, string j1_Ind, int intHskInv, bool blnSharer,
            string m_CompId, string SysNm, string DYN1, string DYN2, string PAXSNO)
        {
            string ErrMsg = "";
            int cntGst = 0, cntAdult = 0, H3_IND = 0, Routing_Appl_Ind = 0, Currency_Gain_Appl_Ind = 0;
            double vDepositAmt = 0;
            string vRNo = "";
            SqlDataReader sDR = null;

            // fnTransactionSno gives the last registration number for type W, and the next one is
            // that plus one, so 1041 gives 1042. A missing or empty value leaves vReg at 0, and
            // the method returns before any transaction is opened.
            DataTable dtTrnSno = fnTransactionSno(2, compId, 0, "W");
            if (dtTrnSno != null && dtTrnSno.Rows.Count > 0 && dtTrnSno.Rows[0]["TRN_SNO"].ToString().Trim() != "")
                vReg = Convert.ToInt64(dtTrnSno.Rows[0]["TRN_SNO"].ToString().Trim()) + 1;
            else
                vReg = 0;
            if (vReg == 0)
                return "Registration No. not defined.";

            // The connection stays open until the finally block. Nothing written from here on is
            // kept unless the commit below runs.
            sqlconn.Open();
            sqlTrans = sqlconn.BeginTransaction();
            scmd = new SqlCommand();
            scmd.Connection = sqlconn;
            scmd.Transaction = sqlTrans;
            try
            {
                // fnCheckFOReserve must return empty before anything is written. Any text it
                // returns becomes the result, and the transaction is rolled back.
                ErrMsg = fnCheckFOReserve("W", vReg.ToString());
                if (ErrMsg == "")
                {
                    // fnTransactionSno1 is given the new number, cast to int, for type W within
                    // the same open transaction.
                    fnTransactionSno1(4, compId, (int)vReg, "W");

                    // scmd is reused for every statement on this transaction, so its parameters
                    // are cleared before and after each one.
                    scmd.Parameters.Clear();
                    scmd.Parameters.AddWithValue("@CompId", compId ?? "");
                    scmd.Parameters.AddWithValue("@ResNo", vResvNo ?? "");
                    // Reads the reservation's deposit and R_NO together with two FO_CONTROL flags.
                    // ROUTING_APPL_IND goes to the routing copy, and EXT_CHRG_EDIT_IND goes to the
                    // deposit posting as Currency_Gain_Appl_Ind.
                    scmd.CommandText = "SELECT ISNULL(DEPOSIT_AMT,0) AS DEPOSIT_AMT, R_NO, (SELECT ISNULL(ROUTING_APPL_IND,0) FROM FO_CONTROL WHERE COMPANY_ID = @CompId) AS ROUTING_APPL_IND, (SELECT ISNULL(EXT_CHRG_EDIT_IND,0) FROM FO_CONTROL WHERE COMPANY_ID = @CompId) AS EXT_CHRG_EDIT_IND FROM FO_RESERVE WHERE COMPANY_ID = @CompId AND RESERVE_NO = @ResNo";
                    DataTable dtRes = new DataTable();
                    sDR = scmd.ExecuteReader();
                    // The reader is closed before the next command, because a connection carries
                    // only one open reader unless multiple active result sets are enabled.
                    dtRes.Load(sDR);
                    sDR.Close();
                    sDR.Dispose();
                    sDR = null;
                    scmd.Parameters.Clear();
                    if (dtRes != null && dtRes.Rows.Count > 0)
                    {
                        // Without a reservation row, the deposit stays 0, vRNo stays empty and
                        // both flags stay 0.
                        vDepositAmt = Convert.ToDouble(dtRes.Rows[0]["DEPOSIT_AMT"].ToString().Trim());
                        vRNo = dtRes.Rows[0]["R_NO"].ToString().Trim();
                        if (dtRes.Rows[0]["ROUTING_APPL_IND"].ToString().Trim() != "")
                            Routing_Appl_Ind = Convert.ToInt32(dtRes.Rows[0]["ROUTING_APPL_IND"].ToString().Trim());
                        if (dtRes.Rows[0]["EXT_CHRG_EDIT_IND"].ToString().Trim() != "")
                            Currency_Gain_Appl_Ind = Convert.ToInt32(dtRes.Rows[0]["EXT_CHRG_EDIT_IND"].ToString().Trim());
                    }

                    // prcUpdateReserve counts the guests and adults that FO_CHECKIN is written with.
                    prcUpdateReserve(vResvNo, Rooms, GstId, vAdult, Sharer, ShrGst, ref cntGst, ref cntAdult, ref H3_IND, SysNm);
                    // The last room in closes the reservation (status 5); its allotment ("A") positions go with it.
                    scmd.Parameters.Clear();
                    scmd.Parameters.AddWithValue("@CompId", compId ?? "");
                    scmd.Parameters.AddWithValue("@ResNo", vResvNo ?? "");
                    scmd.CommandText = "SELECT RESERVE_STATUS FROM FO_RESERVE WHERE COMPANY_ID = @CompId AND RESERVE_NO = @ResNo";
                    // A missing row makes ExecuteScalar return null, which Convert.ToString turns
                    // into an empty string, so nothing is deleted.
                    if (Convert.ToString(scmd.ExecuteScalar()).Trim() == "5")
                        fnRoomPosDelete("A", vResvNo, "1");
                    // The header write and the guest-detail write run in order; the second runs
                    // only when the first succeeds. A non-empty PAXSNO is passed as a flag
                    // alongside PAXSNO itself.
                    if (!PrcRecordDataChkIn(vResvNo, vReg.ToString(), RoomNo, vAdult, vChild, GstId, vArrTm, cntGst, cntAdult, USERID, SysNm, ReqFrm, DYN1, DYN2))
                        ErrMsg = "Checkin not saved.";
                    else if (!prcRecordDetailsChkIn(vResvNo, vReg.ToString(), vReg, PAXSNO != "", GstId, USERID, j1_Ind, m_CompId, PAXSNO))
                        ErrMsg = "Checkin guest details not saved.";
                }
                if (ErrMsg == "")
                {
                    // The reservation-detail update and the copies below run only after both
                    // check-in writes have succeeded.
                    prcUpdateReserveDet(ReqFrm, vResvNo, RoomNo, GstId, vReg.ToString(), PAXSNO);
                    // A routing message only tells that the split fell back to split 1; the check-in
                    // goes on.
                    string vRouteMsg = "";
                    PrcCopyResBsToChkBs(vResvNo, vRNo, vReg.ToString(), Routing_Appl_Ind, FrmDt, ToDt, RoomNo, Room_Ty_Id, ref vRouteMsg);
                    prcCopyResAutoToChkAuto(vResvNo, vReg.ToString(), FrmDt, ToDt);
                    prcAddGuestItemChkIn(vResvNo, vReg.ToString());
                    prcRecordDiscountChkIn(vResvNo, vReg.ToString());
                    // A zero deposit posts nothing.
                    if (vDepositAmt != 0)
                        prcDepositAmountDetail(vDepositAmt, vReg, vResvNo, RoomNo, FrmDt, 0, Currency_Gain_Appl_Ind, USERID);

                    // A sharer joins a room that is already occupied; its registration and position stay.
                    if (!blnShr)
                    {
                        scmd.Parameters.Clear();
                        scmd.Parameters.AddWithValue("@RegNo", vReg);
                        scmd.Parameters.AddWithValue("@CompId", compId ?? "");
                        scmd.Parameters.AddWithValue("@RoomNo", RoomNo ?? "");
                        // Marks the room occupied under the new registration, then books a B
                        // position covering the stay from arrival to departure time.
                        scmd.CommandText = "Update FO_ROOM Set Reg_No = @RegNo, Room_Status_Ind = 'O' Where Company_Id = @CompId And Room_No = @RoomNo";
                        scmd.ExecuteNonQuery();
                        scmd.Parameters.Clear();
                        if (!fnRoomPosCreate("B", FrmDt, ToDt, 1, Room_Ty_Id, RoomNo, vReg, "0", vArrTm, vDepTm, "", "", ""))
                            ErrMsg = "Room position not saved.";
                    }
                }
                // Error text from any step above undoes the whole check-in.
                if (ErrMsg == "")
                    sqlTrans.Commit();
                else
                    sqlTrans.Rollback();
            }
            catch (Exception ex)
            {
                // An exception also rolls back, and its message is returned as the error text.
                sqlTrans.Rollback();
                ErrMsg = ex.Message;
            }
            finally
            {
                // The connection closes on every outcome, so fnFoCheckin can open it again for its
                // read-back query.
                sqlconn.Close();
            }
            return ErrMsg;
        }
    }
}
