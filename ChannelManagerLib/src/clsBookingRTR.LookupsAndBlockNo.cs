/*
 * Reads channel-manager mapping tables and front-office tables to settle the details of an
 * incoming channel booking: amend and tax flags, OTA membership and percentage, the property's
 * user, room type and rate code, check-in and check-out times, the account date, duplicates and a
 * room block to book against. Most methods run on a SqlCommand the caller owns, so they share its
 * connection and transaction, and they reset its parameter list around their queries so values do
 * not carry into the caller's next statement. Results come back as return values or in the class's
 * cr fields; crGetGDSUserRmRt sets crGdsCode, which fnGetChkInOutTime reads. GETBLOCKNO gathers
 * qualifying blocks night by night and passes the per-night lists to GetBlkNo, which picks one
 * block for the whole stay.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using wsInit;

namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Returns the V1_IND flag of the hotel's active YYINTM0105 row for this channel as a
        /// number, and 0 both when the column is null and when no row matches.
        /// </summary>
        public int fnGetMultiRowAmendInd(string gdsCode, string hotelCode, SqlCommand sCmd)
        {
            int multiAmendInd = 0;

            crSql = " SELECT ISNULL(V1_IND,0) AS MULTI_ROW_AMEND_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyID" +
                    " AND CM_ID=@CmID AND A_IND=1 " +
                    " AND A_ID=@HotelCode";

            sCmd.CommandText = crSql;
            sCmd.Parameters.Clear();
            // Unlike the other look-ups, crCompanyID is trimmed here without a null guard, so it
            // must already be set before this call.
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID.Trim());
            sCmd.Parameters.AddWithValue("@CmID", gdsCode.Trim());
            sCmd.Parameters.AddWithValue("@HotelCode", hotelCode ?? "");
            // With no matching row ExecuteScalar gives null, and Convert.ToInt16(null) yields 0,
            // so a missing row reads the same as a cleared flag.
            multiAmendInd = Convert.ToInt16(sCmd.ExecuteScalar());
            sCmd.Parameters.Clear();

            return multiAmendInd;

        }

        /// <summary>
        /// Returns the OTA_PER text of the active YYINTM0104 row for this OTA, hotel and channel.
        /// It returns "" when no row matches or the column is null, because Convert.ToString turns
        /// both null and DBNull into "".
        /// </summary>
        public string fnGetOTAPer(string PartyNM, string HotelCode, string ChmgrType, SqlCommand sCmd)
        {
            string OTAPer = "";
            string strSql = "SELECT OTA_PER FROM YYINTM0104 where COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode " +
                            "AND CM_ID=@CmID AND OTA_ID=@OtaID AND A_IND=1";
            sCmd.CommandText = strSql;
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", HotelCode ?? "");
            sCmd.Parameters.AddWithValue("@CmID", ChmgrType ?? "");
            sCmd.Parameters.AddWithValue("@OtaID", PartyNM ?? "");
            OTAPer = Convert.ToString(sCmd.ExecuteScalar());
            sCmd.Parameters.Clear();
            return OTAPer;
        }
        /// <summary>
        /// Returns the count of active YYINTM0104 rows for this OTA (the booking's source), hotel
        /// and channel, as text: "0" when the source is not a mapped OTA. fnGetOTAPer reads the
        /// same row's percentage.
        /// </summary>
        public string fnGetIsOTA(string PartyNM, string HotelCode, string ChmgrType, SqlCommand sCmd)
        {
            sCmd.CommandText = "SELECT COUNT(*) FROM YYINTM0104 where COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode " +
                               "AND CM_ID=@CmID AND OTA_ID=@OtaID AND A_IND=1";
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", HotelCode ?? "");
            sCmd.Parameters.AddWithValue("@CmID", ChmgrType ?? "");
            sCmd.Parameters.AddWithValue("@OtaID", PartyNM ?? "");
            // COUNT(*) always returns one row, so the result is never empty; several matching rows
            // give a count above 1.
            string isOTA = Convert.ToString(sCmd.ExecuteScalar());
            sCmd.Parameters.Clear();
            return isOTA;
        }

        /// <summary>
        /// Returns the B_IND (rates include tax) flag of the hotel's active YYINTM0105 row for this
        /// channel; "" when there is no such row.
        /// </summary>
        public string crGetTaxInclId(string strGdsCode, string HotelCode, SqlCommand sCmd)
        {
            sCmd.CommandText = "SELECT ISNULL(B_IND,0) AS B_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyID AND CM_ID=@CmID AND INT_HOTEL_ID=@HotelCode AND A_IND=1";
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@CmID", strGdsCode ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", HotelCode ?? "");
            string taxIncl = Convert.ToString(sCmd.ExecuteScalar());
            sCmd.Parameters.Clear();
            return taxIncl;
        }

        /// <summary>
        /// Maps the channel's hotel, room type and rate code to this property's: sets crUser (the
        /// channel manager's login user, YYINTM0101.L_UID), crGdsCode, crRoomType (YYINTM0107) and
        /// crRateCode (YYINTM0106); when the hotel does not keep individual rate codes (M1_IND 0)
        /// an unmapped rate becomes "R". With no active channel-manager row nothing is set.
        /// Returns crUser. The channel booking id only names the booking the look-up is for.
        /// </summary>
        public string crGetGDSUserRmRt(string crCompanyName, string crHotelCode, string crGdsRmTy, string crGdsRtTy, string crResId, string strGdsCode)
        {
            // Opens a connection of its own, which is disposed on return, so these queries run
            // outside any caller transaction.
            using (SqlConnection sCon = new SqlConnection(crConString))
            {
                sCon.Open();
                return crGetGDSUserRmRt(crCompanyName, crHotelCode, crGdsRmTy, crGdsRtTy, strGdsCode, sCon.CreateCommand());
            }
        }

        /// <summary>
        /// The same look-up on the caller's command (and its transaction).
        /// </summary>
        public string crGetGDSUserRmRt(string crCompanyName, string crHotelCode, string crGdsRmTy, string crGdsRtTy, string strGdsCode, SqlCommand sCmd)
        {
            // One parameter set is bound once and reused by all four queries below. Only the
            // command text changes between them, and SQL Server ignores parameters that a given
            // statement does not reference.
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", crHotelCode ?? "");
            sCmd.Parameters.AddWithValue("@CmID", strGdsCode ?? "");
            sCmd.Parameters.AddWithValue("@RmTy", crGdsRmTy ?? "");
            sCmd.Parameters.AddWithValue("@RtTy", crGdsRtTy ?? "");
            sCmd.CommandText = "SELECT L_UID FROM YYINTM0101 WHERE COMPANY_ID=@CompanyID AND A_IND=1 AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID";
            object userId = sCmd.ExecuteScalar();
            // With no active channel-manager row, crUser keeps whatever it held before, and that
            // earlier value is what this method returns.
            if (userId != null && userId != DBNull.Value)
            {
                crUser = userId.ToString().Trim();
                crGdsCode = strGdsCode;
                sCmd.CommandText = "SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_ID=@RmTy AND A_IND=1";
                // An unmapped room type leaves crRoomType as "".
                crRoomType = Convert.ToString(sCmd.ExecuteScalar());
                sCmd.CommandText = "SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_ID=@RtTy AND A_IND=1";
                crRateCode = Convert.ToString(sCmd.ExecuteScalar());
                // This flag query filters only by company and hotel, not by channel, so the first
                // active row for the hotel decides. With no row at all, the null scalar converts
                // to 0 and the hotel is treated as M1_IND 0.
                sCmd.CommandText = "SELECT ISNULL(M1_IND,0) AS M1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND A_IND=1";
                if (Convert.ToInt32(sCmd.ExecuteScalar()) == 0)
                {
                    // For example, with M1_IND 0 and no mapped rate, crRateCode becomes "R" and
                    // crRateCodeIND becomes "". With a mapped rate "BAR", both fields hold "BAR".
                    // When M1_IND is non-zero, crRateCodeIND is left as it was.
                    if (crRateCode == "")
                    {
                        crRateCodeIND = "";
                        crRateCode = "R";
                    }
                    else crRateCodeIND = crRateCode;
                }
            }
            sCmd.Parameters.Clear();
            return crUser;
        }

        /// <summary>
        /// True when the arrival falls on or after the property's account date (FO_CONTROL.CUR_DT).
        /// A failed look-up returns false with its message in ErrMsg.
        /// </summary>
        public bool crChkAccDt(DateTime ArrDt, ref string ErrMsg, SqlCommand sCmd)
        {
            try
            {
                // CONVERT style 101 turns CUR_DT into a date-only string, so the time of day is
                // dropped. If CUR_DT is the 5th, an arrival on the 5th gives 0 and passes, while
                // one on the 4th gives -1 and fails.
                sCmd.CommandText = "SELECT DATEDIFF(DAY,CONVERT(VARCHAR,CUR_DT,101),@ArrDt) FROM FO_CONTROL WHERE COMPANY_ID=@CompanyID";
                sCmd.Parameters.Clear();
                sCmd.Parameters.AddWithValue("@ArrDt", csDate.wFormatDate(ArrDt, csDate.wDateFormat.yyyy_mm_dd, false));
                sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
                // With no FO_CONTROL row for the company, the scalar is null, converts to 0, and
                // the check passes.
                int days = Convert.ToInt32(sCmd.ExecuteScalar());
                sCmd.Parameters.Clear();
                return days >= 0;
            }
            catch (Exception ex)
            {
                sCmd.Parameters.Clear();
                ErrMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the check-in (CIN) or check-out (COUT) time column of the active CR_GDS_OTA row
        /// for this company, channel, property and OTA. Only those two modes name a column.
        /// </summary>
        private string fnGetChkInOutTime(string Mode, string OTAShrtNm)
        {
            string strOutput = "";
            string strField = "";
            if (Mode == "CIN") strField = "CIN_TM";
            else
                if (Mode == "COUT") strField = "COUT_TM";

            // Values are built into the SQL text here rather than passed as parameters, so every
            // single quote is doubled. crGdsCode and crPropertyID are trimmed, so both must be
            // non-null.
            string sql = "SELECT " + strField + " FROM CR_GDS_OTA WHERE COMPANY_ID='" + (crCompanyID ?? "").Replace("'", "''") + "'AND G_CODE='" + crGdsCode.Trim().Replace("'", "''") + "' AND LOC_ID='" + crPropertyID.Trim().Replace("'", "''") + "' AND OTA_ID='" + (OTAShrtNm ?? "").Replace("'", "''") + "' AND A_IND=1";
            strOutput = objDb.wsGetVal(sql);
            return strOutput;
        }

        /// <summary>
        /// Returns true only when FO_RESERVE has no reservation for the company whose O_NM equals
        /// the given id and whose RESERVE_STATUS is not 9. A found reservation and any exception
        /// both return false, so the caller cannot tell a duplicate from a failed query.
        /// </summary>
        protected bool wsChkDuplicateRec(string strCmpID, string strUniqId, SqlCommand _sCmd)
        {
            try
            {
                string sSql = "";
                sSql = " SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID=@CompanyID AND O_NM=@UniqID AND RESERVE_STATUS != 9";
                _sCmd.CommandText = sSql;
                _sCmd.Parameters.Clear();
                _sCmd.Parameters.AddWithValue("@CompanyID", strCmpID ?? "");
                _sCmd.Parameters.AddWithValue("@UniqID", strUniqId ?? "");

                string strRes = Convert.ToString(_sCmd.ExecuteScalar()).Trim();
                _sCmd.Parameters.Clear();

                // Convert.ToString of a null or DBNull scalar is "", so "no row" lands in the true
                // branch.
                if (strRes != "") return false;
                else return true;

            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// Returns the first room block number that can hold Rms rooms on every night from ADT up
        /// to but not including DDT, or 0 when some night has no usable block. RMSAVAIL is set to 0
        /// only on those failure paths and is left untouched on success. BlockType is set to the
        /// BLK_TYPE of the last block looked at; the rooms of ReserveNo (the booking being amended)
        /// are left out of the block's count.
        /// </summary>
        protected int GETBLOCKNO(DateTime ADT, DateTime DDT, string TID, string RTY, string RMTY, int Rms, ref int RMSAVAIL, SqlCommand cmdTra, bool blnUsrOvrBlk, ref int BlockType, string ReserveNo)
        {
            int rowC = 0;
            string[] dtArr;
            int count = 0;
            int rmbl = 0, tempRmBlk = 0;
            string strBlockNoList = string.Empty;
            DataTable dtMain;
            SqlDataReader dr;
            int AllocCnt = 0;
            string[] strTemp;
            int BlkNo = 0;

            // The night count is the day difference between arrival and departure. For example,
            // arrival on the 10th and departure on the 13th give 3 nights: the 10th, 11th and
            // 12th. Each loop pass handles one night and then advances ADT by a day.
            crSql = " SELECT DATEDIFF(DAY,'" + csDate.wFormatDate(ADT, csDate.wDateFormat.wYMD) + "'," +
                    "'" + csDate.wFormatDate(DDT, csDate.wDateFormat.wYMD) + "')";
            cmdTra.CommandText = crSql;
            rowC = Convert.ToInt32(cmdTra.ExecuteScalar());

            dtArr = new string[rowC];
            for (int i = 0; i < rowC; i++)
            {
                count = 0;
                rmbl = 0;
                tempRmBlk = 0;
                strBlockNoList = string.Empty;
                crSql = " SELECT RM_BLK_NO,ROOM,ISNULL(BLK_TYPE,0) AS BLK_TYPE FROM FO_RM_BLK WHERE COMPANY_ID=@CompanyID " +
                        " AND '" + csDate.wFormatDate(ADT, csDate.wDateFormat.wYMD) + "'" +
                        " BETWEEN FR_DT AND TO_DT AND " +
                        " TRV_AGENT_ID =@AgentID" +
                        " AND STATUS_IND IN(1)";

                cmdTra.Parameters.Clear();
                cmdTra.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
                cmdTra.Parameters.AddWithValue("@AgentID", TID ?? "");

                // RTY and RMTY both filter ROOM_TY_ID, so when both are given a block matches only
                // if the two values are equal.
                if (RTY != "" && RTY != null)
                {
                    crSql += " AND ROOM_TY_ID=@RoomTypeRTY";
                    cmdTra.Parameters.AddWithValue("@RoomTypeRTY", RTY);
                }
                if (RMTY != "")
                {
                    crSql += " AND ROOM_TY_ID=@RoomTypeRMTY";
                    cmdTra.Parameters.AddWithValue("@RoomTypeRMTY", RMTY ?? "");
                }
                dtMain = new DataTable();
                cmdTra.CommandText = crSql;
                dr = cmdTra.ExecuteReader();
                dtMain.Load(dr);
                cmdTra.Parameters.Clear();

                if (dtMain.Rows.Count != 0)
                {
                    for (int j = 0; j < dtMain.Rows.Count; j++)
                    {
                        // Sums the FO_RM_BLK_POS rooms of this block on the night being checked.
                        // The block number is written into the text from the row just read, and
                        // when ReserveNo is given, the rooms of that reservation are left out of
                        // the sum.
                        crSql = " SELECT ISNULL(SUM(ROOM),0) AS ROOMS FROM FO_RM_BLK_POS " +
                                " WHERE COMPANY_ID=@CompanyID " +
                                " AND STATUS_DT ='" + csDate.wFormatDate(ADT, csDate.wDateFormat.wYMD) + "'" +
                                " AND RM_BLK_NO=" + dtMain.Rows[j]["RM_BLK_NO"].ToString().Trim();

                        cmdTra.Parameters.Clear();
                        cmdTra.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
                        if (RMTY != "")
                        {
                            crSql += " AND ROOM_TY_ID=@RoomTypeRMTY";
                            cmdTra.Parameters.AddWithValue("@RoomTypeRMTY", RMTY ?? "");
                        }
                        if (!string.IsNullOrEmpty(ReserveNo))
                        {
                            crSql += " AND RES_NO!=@ReserveNo";
                            cmdTra.Parameters.AddWithValue("@ReserveNo", ReserveNo);
                        }
                        cmdTra.CommandText = crSql;
                        AllocCnt = Convert.ToInt32(cmdTra.ExecuteScalar());
                        BlockType = Convert.ToInt32(dtMain.Rows[j]["BLK_TYPE"]);
                        cmdTra.Parameters.Clear();

                        rmbl = AllocCnt;
                        // A block joins the night's list only when its sum is above 0 and at least
                        // Rms. For example, with Rms 2, sums of 0, 1 and 3 give skip, skip and
                        // qualify.
                        if (rmbl > 0)
                        {
                            if (AllocCnt < Rms)
                            {
                                continue;
                            }
                            else
                            {
                                if (strBlockNoList == "")
                                    strBlockNoList = dtMain.Rows[j]["RM_BLK_NO"].ToString().Trim();
                                else
                                    strBlockNoList = strBlockNoList + "," + dtMain.Rows[j]["RM_BLK_NO"].ToString().Trim();
                            }


                        }

                    }
                    // With the user override on, a night that has blocks but none qualifying falls
                    // back to the first block row returned, whatever its count.
                    if (blnUsrOvrBlk == true)
                    {
                        if (strBlockNoList == "")
                            strBlockNoList = dtMain.Rows[0]["RM_BLK_NO"].ToString().Trim();
                    }
                }
                else
                {
                    RMSAVAIL = 0;
                    return RMSAVAIL;
                }
                if (strBlockNoList == "")
                {
                    RMSAVAIL = 0;
                    return RMSAVAIL;
                }


                // Each slot of dtArr holds one night's comma-separated block list, in the order
                // the blocks were returned.
                dtArr[i] = strBlockNoList;
                ADT = ADT.AddDays(1);

            }
            int blkst = 0;
            // For a single night there is nothing to intersect, so the first qualifying block of
            // that night is taken.
            if (dtArr.Length > 1) blkst = GetBlkNo(dtArr);
            else
            {
                strTemp = dtArr[0].ToString().Trim().Split(',');
                blkst = Convert.ToInt32(strTemp[0].Trim());
            }
            return blkst;
        }

        /// <summary>
        /// Given one comma-separated list of qualifying block numbers a night, returns the first
        /// block of the first night's list that every other night's list also holds, so one block
        /// covers the whole stay; 0 when no block does.
        /// </summary>
        internal static int GetBlkNo(string[] s)
        {
            // The first night's order decides which common block wins. For example, with lists
            // "5,7", "7" and "7,9", block 5 fails on the second night and block 7 is in all three,
            // so 7 is returned.
            foreach (string blk in s[0].Split(','))
            {
                bool inAll = true;
                for (int i = 1; i < s.Length && inAll; i++)
                    inAll = Array.IndexOf(s[i].Split(','), blk) >= 0;
                if (inAll)
                    return Convert.ToInt32(blk.Trim());
            }
            return 0;
        }
    }
}
