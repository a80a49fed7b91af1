/*
 * Writes a booking's guest profile, reservation detail and room-position rows through one
 * SqlCommand supplied by the caller, and each method overwrites that command's CommandText and
 * often its Parameters. CreateGuest matches or creates an FO_GUEST profile for every booking guest
 * and leaves the last guest's id, names and gender in instance fields. CreateResDetail reads those
 * fields to insert the Fo_Reserve_Det row. FOTrnSno issues serial numbers from FO_Trn_Type,
 * fnRoomBlockPosCreate and the fnFORoomPos methods write one row per stay day into FO_RM_BLK_POS
 * or FO_ROOM_POS, and fnRoomPosDelete removes such rows. Methods with catch blocks log the error
 * to the database and rethrow, except CreateGuest, which returns a message.
 */
using System;
using System.Data;

using ADODB;
using System.Data.SqlClient;
using System.Collections;
using wsInit;
using System.Net.Mail;
using Newtonsoft.Json;
using CommonFunction;
using System.Xml.Serialization;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using WinTariffPosting;
using System.Data.OleDb;
using System.Net.Http;

namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        private bool CreateResDetail(int Sno, SqlCommand cmdTran)
        {
            String strColumns = String.Empty;
            String strValues = String.Empty;
            String strSql = String.Empty;
            try
            {
                // Clearing first makes fnAddResParam start at @p0; parameters left from an earlier
                // statement on the shared command would shift the numbering and be sent along with
                // this insert.
                cmdTran.Parameters.Clear();
                // DefaultNameInd 0 or 1 gives "Last, First" and 2 gives "First Last": wsGlnm
                // "Smith " and wsGfnm "Ann" become "Smith, Ann" or "Ann Smith". Any other value
                // leaves vGstNm as it was, for example the upper-case form CreateGuest set.
                if (DefaultNameInd == 1 || DefaultNameInd == 0) vGstNm = wsGlnm.Trim() + ", " + wsGfnm.Trim(); else if (DefaultNameInd == 2) vGstNm = wsGfnm.Trim() + " " + wsGlnm.Trim();
                strColumns = "Company_Id,Reserve_No,Guest_Sno,Guest_Title_Id,Guest_NM";
                // GUEST_NM is cut to 40 characters by SQL LEFT on the server, not in C#, and the
                // title is bound trimmed.
                strValues = "'" + crCompanyID + "','" + wsPmrno + "','" + Sno + "'," + fnAddResParam(cmdTran, wsGtit.Trim()) + ",LEFT(" + fnAddResParam(cmdTran, vGstNm) + ",40)";

                // First and last names go to C2_N1 and C2_N2 untrimmed and cut to 30 and 25
                // characters. For a DefaultNameInd outside 0 to 2 both columns are left out.
                if (DefaultNameInd == 1 || DefaultNameInd == 2 || DefaultNameInd == 0)
                {
                    strColumns += ",C2_N1,C2_N2";
                    strValues += ",LEFT(" + fnAddResParam(cmdTran, wsGfnm) + ",30),LEFT(" + fnAddResParam(cmdTran, wsGlnm) + ",25)";
                }
                // G_Id links the detail row to the profile id CreateGuest left in wsPGid; it is
                // bound as text and written only when that text is not blank.
                if (wsPGid.ToString().Trim() != "")
                {
                    strColumns += ",G_Id"; strValues = strValues + "," + fnAddResParam(cmdTran, wsPGid.ToString().Trim());
                }

                // The K2_IND 2 block and the K2_IND 3 or 4 block add the same F_* and DF_*
                // columns. Because K2_IND holds one value, only one block runs, which keeps each
                // column name from appearing twice. If both ran, SQL Server would reject the
                // insert.
                if (K2_IND == 2)
                {
                    if (wsP_IND != 0)
                    {
                        // Zero counts as not set and leaves F_IND out; a non-zero value is written
                        // as a literal.
                        strColumns += ",F_IND"; strValues = strValues + "," + wsP_IND + "";
                    }
                    if (wsA_FL != "")
                    {
                        strColumns += ",F_No"; strValues = strValues + "," + fnAddResParam(cmdTran, wsA_FL);
                    }
                    if (wsA_DT != "")
                    {
                        // Dates go through csDate.wFormatDate in year-month-day form and are
                        // quoted as literals. Any exception that routine throws lands in the catch
                        // below.
                        strColumns += ",F_TM"; strValues = strValues + ",'" + csDate.wFormatDate(wsA_DT, csDate.wDateFormat.cYearMMDD) + "'";
                    }
                    if (wsPT_TY != "")
                    {
                        strColumns += ",F_TY"; strValues = strValues + "," + fnAddResParam(cmdTran, wsPT_TY);
                    }
                    if (wsP_DR != "")
                    {
                        strColumns += ",H_ID"; strValues = strValues + "," + fnAddResParam(cmdTran, wsP_DR);
                    }
                    if (wsD_IND != 0)
                    {
                        strColumns += ",DF_Ind"; strValues = strValues + "," + wsD_IND + "";
                    }
                    if (wsD_FL != "")
                    {
                        strColumns += ",DF_No"; strValues = strValues + "," + fnAddResParam(cmdTran, wsD_FL);
                    }
                    if (wsD_DT != "")
                    {
                        strColumns += ",DF_TM"; strValues = strValues + ",'" + csDate.wFormatDate(wsD_DT, csDate.wDateFormat.cYearMMDD) + "'";
                    }
                    if (wsDT_TY != "")
                    {
                        strColumns += ",DF_TY"; strValues = strValues + "," + fnAddResParam(cmdTran, wsDT_TY);
                    }
                    if (wsD_DR != "")
                    {
                        strColumns += ",AA_IND"; strValues = strValues + "," + fnAddResParam(cmdTran, wsD_DR);
                    }
                }
                // Gend_Id is written only when Gend_Ind is 1 and a gender code is present.
                // CreateGuest defaults wsGgend to "M" when the booking omits it.
                if (Gend_Ind == 1)
                {
                    if (wsGgend.Trim() != "")
                    {
                        strColumns += ",Gend_Id"; strValues = strValues + "," + fnAddResParam(cmdTran, wsGgend);
                    }
                }

                if (wgRm_Ex != "")
                {
                    strColumns += ",RM_EX"; strValues = strValues + "," + fnAddResParam(cmdTran, wgRm_Ex);
                }
                // AB_IND is added only for the value 1, which is written as the literal 1.
                if (wsInf_Ind == 1)
                {
                    strColumns += ",AB_IND"; strValues = strValues + "," + wsInf_Ind + "";
                }
                if (wsA_Amt != "")
                {
                    strColumns += ",F_AM"; strValues = strValues + "," + fnAddResParam(cmdTran, wsA_Amt);
                }
                if (wsD_Amt != "")
                {
                    strColumns += ",DF_AM"; strValues = strValues + "," + fnAddResParam(cmdTran, wsD_Amt);
                }
                // This block repeats the F_* and DF_* columns of the K2_IND 2 block. It also adds
                // the SEC, TRNS, DSEC and DTRNS column pairs and the P_* and D_* columns, each
                // only when its field is non-empty.
                if (K2_IND == 3 || K2_IND == 4)
                {
                    if (wsP_IND != 0)
                    {
                        strColumns += ",F_IND"; strValues = strValues + "," + wsP_IND + "";
                    }
                    if (wsA_FL != "")
                    {
                        strColumns += ",F_No"; strValues = strValues + "," + fnAddResParam(cmdTran, wsA_FL);
                    }
                    if (wsA_DT != "")
                    {
                        strColumns += ",F_TM"; strValues = strValues + ",'" + csDate.wFormatDate(wsA_DT, csDate.wDateFormat.cYearMMDD) + "'";
                    }
                    if (wsPT_TY != "")
                    {
                        strColumns += ",F_TY"; strValues = strValues + "," + fnAddResParam(cmdTran, wsPT_TY);
                    }
                    if (wsP_DR != "")
                    {
                        strColumns += ",H_ID"; strValues = strValues + "," + fnAddResParam(cmdTran, wsP_DR);
                    }
                    if (wsD_IND != 0)
                    {
                        strColumns += ",DF_Ind"; strValues = strValues + "," + wsD_IND + "";
                    }
                    if (wsD_FL != "")
                    {
                        strColumns += ",DF_No"; strValues = strValues + "," + fnAddResParam(cmdTran, wsD_FL);
                    }
                    if (wsD_DT != "")
                    {
                        strColumns += ",DF_TM"; strValues = strValues + ",'" + csDate.wFormatDate(wsD_DT, csDate.wDateFormat.cYearMMDD) + "'";
                    }
                    if (wsDT_TY != "")
                    {
                        strColumns += ",DF_TY"; strValues = strValues + "," + fnAddResParam(cmdTran, wsDT_TY);
                    }
                    if (wsD_DR != "")
                    {
                        strColumns += ",AA_IND"; strValues = strValues + "," + fnAddResParam(cmdTran, wsD_DR);
                    }
                    if (SECNAR != "")
                    {
                        strColumns += ",SEC_NAR"; strValues = strValues + "," + fnAddResParam(cmdTran, SECNAR);
                    }
                    // The *_DT values are quoted date literals like F_TM; every other column in
                    // this block is bound as a parameter.
                    if (SECDT != "")
                    {
                        strColumns += ",SEC_DT"; strValues = strValues + ",'" + csDate.wFormatDate(SECDT, csDate.wDateFormat.cYearMMDD) + "'";
                    }
                    if (TRNSNAR != "")
                    {
                        strColumns += ",TRNS_NAR"; strValues = strValues + "," + fnAddResParam(cmdTran, TRNSNAR);
                    }
                    if (TRNSDT != "")
                    {
                        strColumns += ",TRNS_DT"; strValues = strValues + ",'" + csDate.wFormatDate(TRNSDT, csDate.wDateFormat.cYearMMDD) + "'";
                    }
                    if (DSECNAR != "")
                    {
                        strColumns += ",DSEC_NAR"; strValues = strValues + "," + fnAddResParam(cmdTran, DSECNAR);
                    }
                    if (DSECDT != "")
                    {
                        strColumns += ",DSEC_DT"; strValues = strValues + ",'" + csDate.wFormatDate(DSECDT, csDate.wDateFormat.cYearMMDD) + "'";
                    }
                    if (DTRNSNAR != "")
                    {
                        strColumns += ",DTRNS_NAR"; strValues = strValues + "," + fnAddResParam(cmdTran, DTRNSNAR);
                    }
                    if (DTRNSDT != "")
                    {
                        strColumns += ",DTRNS_DT"; strValues = strValues + ",'" + csDate.wFormatDate(DTRNSDT, csDate.wDateFormat.cYearMMDD) + "'";
                    }
                    if (PTC != "")
                    {
                        strColumns += ",P_T_C"; strValues = strValues + "," + fnAddResParam(cmdTran, PTC);
                    }
                    if (DTC != "")
                    {
                        strColumns += ",D_T_C"; strValues = strValues + "," + fnAddResParam(cmdTran, DTC);
                    }
                    if (PCURID != "")
                    {
                        strColumns += ",P_CUR_ID"; strValues = strValues + "," + fnAddResParam(cmdTran, PCURID);
                    }
                    if (PTRANSID != "")
                    {
                        strColumns += ",P_TRANS_ID"; strValues = strValues + "," + fnAddResParam(cmdTran, PTRANSID);
                    }
                    if (PADLIND != "")
                    {
                        strColumns += ",P_ADL_IND"; strValues = strValues + "," + fnAddResParam(cmdTran, PADLIND);
                    }
                    if (DCURID != "")
                    {
                        strColumns += ",D_CUR_ID"; strValues = strValues + "," + fnAddResParam(cmdTran, DCURID);
                    }
                    if (DTRANSID != "")
                    {
                        strColumns += ",D_TRANS_ID"; strValues = strValues + "," + fnAddResParam(cmdTran, DTRANSID);
                    }
                    if (DADLIND != "")
                    {
                        strColumns += ",D_ADL_IND"; strValues = strValues + "," + fnAddResParam(cmdTran, DADLIND);
                    }
                    if (PTCCHD != "")
                    {
                        strColumns += ",P_T_C_CHD"; strValues = strValues + "," + fnAddResParam(cmdTran, PTCCHD);
                    }
                    if (PDISCADL != "")
                    {
                        strColumns += ",P_DISC_ADL"; strValues = strValues + "," + fnAddResParam(cmdTran, PDISCADL);
                    }
                    if (PDISCCHD != "")
                    {
                        strColumns += ",P_DISC_CHD"; strValues = strValues + "," + fnAddResParam(cmdTran, PDISCCHD);
                    }
                    if (PDISCNAR != "")
                    {
                        strColumns += ",P_DISC_NAR"; strValues = strValues + "," + fnAddResParam(cmdTran, PDISCNAR);
                    }
                    if (DTCCHD != "")
                    {
                        strColumns += ",D_T_C_CHD"; strValues = strValues + "," + fnAddResParam(cmdTran, DTCCHD);
                    }
                    if (DDISCADL != "")
                    {
                        strColumns += ",D_DISC_ADL"; strValues = strValues + "," + fnAddResParam(cmdTran, DDISCADL);
                    }
                    if (DDISCCHD != "")
                    {
                        strColumns += ",D_DISC_CHD"; strValues = strValues + "," + fnAddResParam(cmdTran, DDISCCHD);
                    }
                    if (DDISCNAR != "")
                    {
                        strColumns += ",D_DISC_NAR"; strValues = strValues + "," + fnAddResParam(cmdTran, DDISCNAR);
                    }
                    if (PTRANSNO != "")
                    {
                        strColumns += ",P_TRANS_NO"; strValues = strValues + "," + fnAddResParam(cmdTran, PTRANSNO);
                    }
                    if (DTRANSNO != "")
                    {
                        strColumns += ",D_TRANS_NO"; strValues = strValues + "," + fnAddResParam(cmdTran, DTRANSNO);
                    }
                }
                // Columns and values stay aligned because every branch appends to both lists in
                // one step. With DefaultNameInd 1 and no optional data except names, the columns
                // Company_Id,Reserve_No,Guest_Sno,Guest_Title_Id,Guest_NM,C2_N1,C2_N2 meet the
                // values 'C01','1005','1',@p0,LEFT(@p1,40),LEFT(@p2,30),LEFT(@p3,25).
                strSql = "Insert into Fo_Reserve_Det(" + strColumns + ")values(" + strValues + ")";
                cmdTran.CommandText = strSql;  

                cmdTran.ExecuteNonQuery();
                // Clearing again after the insert hands cmdTran back with no parameters, so the
                // caller's next statement on it does not carry these @pN values.
                cmdTran.Parameters.Clear();
                return true;

            }
            catch (Exception ex)
            {
                // A failure while logging is swallowed so that the original error is still
                // rethrown. The new Exception carries the original message and stack trace as
                // text, but not the original type or the exception itself.
                try
                {
                    ClsDataBaseLog clsDataBaseLog = new ClsDataBaseLog();
                    clsDataBaseLog.fnCreateLogtoDB(ex.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception lx)
                {

                }
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates or updates the guest profile (FO_GUEST) of each booking guest and leaves its id
        /// in wsPGid. Guests are kept under "WS" when MST_INST_CONT has C1_IND and J1_IND set (one
        /// profile list for all properties), otherwise under crCompanyID; that company id is
        /// returned in gstCompanyId. An existing profile with the same names (and mobile or e-mail,
        /// when the booking gives one) is updated; without mobile and e-mail a new profile is made.
        /// Returns "", or a message (the error is logged) when the guest cannot be made.
        /// </summary>
        private string CreateGuest(SqlCommand cmdTran, GreenwichMeanTime objGlobTime, ref string gstCompanyId)
        {
            // CRSUserID becomes the UPDATE_BY and C_BY value for every profile written in this
            // call.
            CRSUserID = crUser;
            try
            {
                DataTable dtInst = new DataTable();
                // Only the first row of MST_INST_CONT is read. If the table is empty, Rows[0]
                // throws and the catch below returns the failure message.
                dtInst.Load(fnParamCommand(cmdTran, "SELECT ISNULL(C1_IND,0) AS C1_IND, ISNULL(J1_IND,0) AS J1_IND, DEFAULT_LANG_ID FROM MST_INST_CONT").ExecuteReader());
                if (Convert.ToInt16(dtInst.Rows[0]["C1_IND"]) == 1 && Convert.ToInt16(dtInst.Rows[0]["J1_IND"]) == 1)
                    gstCompanyId = "WS";
                else
                    gstCompanyId = crCompanyID;
                // The default language becomes LANG_ID on new profiles only, because the UPDATE
                // below does not set LANG_ID.
                sLanguage = dtInst.Rows[0]["DEFAULT_LANG_ID"].ToString();

                // e4_ind comes from the YYINTM0105 row for this company and channel code. With no
                // row, ExecuteScalar gives null, Convert.ToString turns that into "", and the card
                // parameters below are bound as NULL.
                e4_ind = Convert.ToString(fnParamCommand(cmdTran, "SELECT ISNULL(E_ID,'') AS E_ID FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND CM_ID=@CmId",
                    "@CompanyId", crCompanyID, "@CmId", crGdsCode).ExecuteScalar());
                string caller = "";
                // gstGmttime is SQL text built once before the loop and spliced into the INSERT
                // and UPDATE for UPDATE_DT and C_DT, so every guest in this call gets the same
                // expression.
                string gstGmttime = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.gUpdateDt, objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1"), ref caller);

                // Guests are handled in turn through shared instance fields. When a later guest's
                // address fields are null, that guest keeps the previous guest's values, and
                // wsPGid ends as the last guest's id.
                for (int i = 0; i < crResGuest.Length; i++)
                {
                    // Null phone, e-mail and names become empty strings, which the matching below
                    // treats as absent; names are stored trimmed.
                    string gsTelRes = (crResGuest[i].gsTelRes ?? "").Trim();
                    string gsEmail1 = (crResGuest[i].gsEmail1 ?? "").Trim();
                    string gsFirst = (crResGuest[i].gsFirstName ?? "").Trim();
                    string gsLast = (crResGuest[i].gsLastName ?? "").Trim();

                    // Card details are kept only when YYINTM0105.E_ID is 1; the number is masked
                    // to its last 4 digits.
                    if (i > 0)
                    {
                        // From the second guest on, the card fields are cleared, so a card stays
                        // only with the guest whose entry carries it. The first guest starts from
                        // whatever those fields already held.
                        wsCctype = "";
                        wsCcnum = "";
                        wsCcexp = "";
                    }
                    if (crResGuest[i].gsCardType != null)
                        wsCctype = crResGuest[i].gsCardType.Length > 6 ? crResGuest[i].gsCardType.Substring(0, 6) : crResGuest[i].gsCardType;
                    if (crResGuest[i].gsCardNo != null)
                    {
                        // The number is cut to 20 characters, then every character except the last
                        // 4 is starred: "123456789012" becomes "********9012". A number of 4
                        // characters or fewer is kept as it is.
                        wsCcnum = crResGuest[i].gsCardNo.Length > 20 ? crResGuest[i].gsCardNo.Substring(0, 20) : crResGuest[i].gsCardNo;
                        if (wsCcnum.Length > 4)
                            wsCcnum = new string('*', wsCcnum.Length - 4) + wsCcnum.Substring(wsCcnum.Length - 4);
                    }
                    if (!string.IsNullOrEmpty(crResGuest[i].gsCardExp))
                        wsCcexp = crResGuest[i].gsCardExp;

                    string gsCountry = (crResGuest[i].gsCountry ?? "").Trim();
                    if (gsCountry != "")
                    {
                        // The lookup column follows the length of the given value: "FR" is matched
                        // on ISO_CD2, "FRA" on ISO_CD3 and "France" on COUNTRY_NM. The column name
                        // comes only from these three literals, and the value is bound. With no
                        // match, wsGcntr is empty and @CountryId is bound as NULL.
                        string cntCol = gsCountry.Length == 2 ? "ISO_CD2" : (gsCountry.Length == 3 ? "ISO_CD3" : "COUNTRY_NM");
                        wsGcntr = Convert.ToString(fnParamCommand(cmdTran, "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE " + cntCol + "=@Country", "@Country", gsCountry).ExecuteScalar());
                    }
                    else
                        wsGcntr = fnGetCountryID(cmdTran);
                    // Nationality follows the country chosen above.
                    wsGNat = wsGcntr;

                    // Names are matched as given (an empty first name matches a profile without
                    // one), narrowed by mobile and/or e-mail when the booking has them.
                    bool noIdMatch = (gsTelRes == "" && gsEmail1 == "");
                    // When the booking has both mobile and e-mail, a profile matching either one
                    // is accepted. A guest with the same names and e-mail but a new mobile
                    // therefore counts as the same profile.
                    string gstSql = "SELECT GUEST_ID FROM FO_GUEST WHERE COMPANY_ID=@GstCompanyId AND ISNULL(O1_NM,'')=@FirstNm AND ISNULL(P1_NM,'')=@LastNm";
                    if (gsTelRes != "" && gsEmail1 != "")
                        gstSql += " AND (MOBILE=@Mobile OR EMAIL=@Email)";
                    else if (gsEmail1 != "")
                        gstSql += " AND EMAIL=@Email";
                    else if (gsTelRes != "")
                        gstSql += " AND MOBILE=@Mobile";
                    DataTable dtGst = new DataTable();
                    // All five parameters are supplied whatever the filter; @Mobile and @Email are
                    // not referenced when the text omits them.
                    dtGst.Load(fnParamCommand(cmdTran, gstSql, "@GstCompanyId", gstCompanyId, "@FirstNm", gsFirst, "@LastNm", gsLast, "@Mobile", gsTelRes, "@Email", gsEmail1).ExecuteReader());

                    // A missing title falls back to the title entry named by a single space, then
                    // to "Mr.". wsGtit is not reset per guest, so a title found for one guest
                    // carries over to the guests after it.
                    if (wsGtit == "")
                    {
                        wsGtit = Convert.ToString(fnParamCommand(cmdTran, "SELECT GUEST_INFORM_ID FROM FO_GUEST_INFORM WHERE COMPANY_ID=@GstCompanyId AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_NM=' '", "@GstCompanyId", gstCompanyId).ExecuteScalar()).Trim();
                        if (wsGtit == "")
                            wsGtit = Convert.ToString(fnParamCommand(cmdTran, "SELECT GUEST_INFORM_ID FROM FO_GUEST_INFORM WHERE COMPANY_ID=@GstCompanyId AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_NM='Mr.'", "@GstCompanyId", gstCompanyId).ExecuteScalar()).Trim();
                    }

                    // If several profiles match, the first row returned is taken; no ORDER BY
                    // fixes which row that is.
                    bool gstFound = dtGst.Rows.Count > 0 && !noIdMatch;
                    if (gstFound)
                        wsPGid = Convert.ToInt64(dtGst.Rows[0]["GUEST_ID"]);
                    else
                    {
                        // FOTrnSno returns 0 only when FO_Trn_Type has no 'G' row for
                        // gstCompanyId. The method then stops, and profiles already written for
                        // earlier guests in this call are not undone here.
                        wsPGid = Convert.ToInt64(FOTrnSno("G", cmdTran, gstCompanyId));
                        if (wsPGid == 0)
                            return "Can't create Guest Id";
                        // A counter behind the stored ids moves on past the highest one.
                        if (Convert.ToInt32(fnParamCommand(cmdTran, "SELECT COUNT(*) FROM FO_GUEST WHERE COMPANY_ID=@GstCompanyId AND GUEST_ID=@GuestId", "@GstCompanyId", gstCompanyId, "@GuestId", wsPGid).ExecuteScalar()) > 0)
                        {
                            // Example: the counter yields 501, but 501 is already stored and the
                            // highest id is 650. The id becomes 651 and TRN_SNO is set to 651, so
                            // the next FOTrnSno call returns 652.
                            wsPGid = Convert.ToInt64(fnParamCommand(cmdTran, "SELECT MAX(GUEST_ID)+1 FROM FO_GUEST WHERE COMPANY_ID=@GstCompanyId", "@GstCompanyId", gstCompanyId).ExecuteScalar());
                            fnParamCommand(cmdTran, "UPDATE FO_TRN_TYPE SET TRN_SNO=@GuestId WHERE COMPANY_ID=@GstCompanyId AND UPPER(TRN_TY_ID)='G'", "@GstCompanyId", gstCompanyId, "@GuestId", wsPGid).ExecuteNonQuery();
                        }
                    }

                    // The display name is upper-cased here, "SMITH, ANN" or "ANN SMITH" with
                    // DefaultNameInd 2, and cut to 40 for GUEST_NM. CreateResDetail rebuilds
                    // vGstNm from wsGfnm and wsGlnm without upper-casing for DefaultNameInd 0 to
                    // 2.
                    if (DefaultNameInd == 2)
                        vGstNm = gsFirst.ToUpper() + " " + gsLast.ToUpper();
                    else
                        vGstNm = gsLast.ToUpper() + ", " + gsFirst.ToUpper();
                    wsGfnm = gsFirst;
                    wsGlnm = gsLast;
                    // Address fields are overwritten only when the booking supplies them, even
                    // with an empty string; a null keeps the previous value.
                    if (crResGuest[i].gsAdd1Home != null) wsGa1 = crResGuest[i].gsAdd1Home.Trim();
                    if (crResGuest[i].gsAdd2Home != null) wsGa2 = crResGuest[i].gsAdd2Home.Trim();
                    if (crResGuest[i].gsAdd3Home != null) wsGa3 = crResGuest[i].gsAdd3Home.Trim();
                    if (crResGuest[i].gsCityHome != null) wsGcity = crResGuest[i].gsCityHome.Trim();
                    if (crResGuest[i].gsZipHome != null) wsGzip = crResGuest[i].gsZipHome.Trim();
                    // The booking's telephone is stored as MOBILE through @Mobile, while RES_TEL
                    // takes wsGmob, which this loop does not set.
                    wsGrtel = gsTelRes;
                    wsGeml = gsEmail1;
                    // A missing gender defaults to "M"; a supplied value is used trimmed, even if
                    // it is empty.
                    wsGgend = crResGuest[i].gsGender != null ? crResGuest[i].gsGender.Trim() : "M";

                    // Text is cut to its column width in C# by Left before binding: names, address
                    // lines, phones and e-mail to 40, first name to 30, city to 25 and zip to 10.
                    // The last name gets 40 here against 25 in C2_N2. Fields such as wsMksgt,
                    // wsGTy, wsDocTy and the wsGW* lines are not set in this method and are bound
                    // unchanged.
                    SqlCommand cmdGst = fnParamCommand(cmdTran, "",
                        "@GstCompanyId", gstCompanyId, "@GuestId", wsPGid, "@TitleId", wsGtit, "@GuestNm", Left(vGstNm, 40), "@FirstNm", Left(wsGfnm, 30), "@LastNm", Left(wsGlnm, 40),
                        "@Add1", Left(wsGa1, 40), "@Add2", Left(wsGa2, 40), "@Add3", Left(wsGa3, 40), "@Place", Left(wsGcity, 25), "@PinCd", Left(wsGzip, 10),
                        "@Mobile", Left(wsGrtel, 40), "@Email", Left(wsGeml, 40), "@ResTel", Left(wsGmob, 40), "@OffTel", wsGotel, "@LangId", sLanguage,
                        "@MarkSeg", wsMksgt, "@GuestTy", wsGTy, "@Gender", wsGgend, "@DocTy", wsDocTy, "@DocNo", wsDocNo, "@Prof", wsProf, "@Sal", wsG_Sal,
                        "@Binst", wsBinst, "@Bsrc", wsBsrc, "@GuestSta", wsGuestSta, "@PartyId", crCompanyCode, "@UserId", CRSUserID, "@CrGid", wsCGid,
                        "@OA1", wsGWa1, "@OA2", wsGWa2, "@OA3", wsGWa3, "@OA5", wsGWcity, "@OA6", wsGWzip, "@OA7", wsGWcntr);
                    // Empty optional values are bound as DBNull, and DateTime.MinValue marks an
                    // absent date of birth.
                    cmdGst.Parameters.AddWithValue("@CountryId", wsGcntr != "" ? (object)wsGcntr : DBNull.Value);
                    cmdGst.Parameters.AddWithValue("@Dob", crResGuest[i].gsDob != DateTime.MinValue ? (object)crResGuest[i].gsDob : DBNull.Value);
                    cmdGst.Parameters.AddWithValue("@Loyalty", wsLoyalty != "" ? (object)wsLoyalty : DBNull.Value);
                    cmdGst.Parameters.AddWithValue("@GreenTax", wsGreenTax != "" ? (object)wsGreenTax : DBNull.Value);
                    // Card type, masked number and expiry are bound only when e4_ind is "1" and
                    // the value is non-blank; otherwise they are NULL. Because the UPDATE always
                    // sets C_TY, C_NO and C_E, an update in that case clears any card stored on
                    // the profile.
                    cmdGst.Parameters.AddWithValue("@CardTy", e4_ind.Trim() == "1" && wsCctype.Trim() != "" ? (object)wsCctype.Trim() : DBNull.Value);
                    cmdGst.Parameters.AddWithValue("@CardNo", e4_ind.Trim() == "1" && wsCcnum.Trim() != "" ? (object)wsCcnum.Trim() : DBNull.Value);
                    cmdGst.Parameters.AddWithValue("@CardExp", e4_ind.Trim() == "1" && wsCcexp.Trim() != "" ? (object)wsCcexp.Trim() : DBNull.Value);
                    // A new profile gets the country in COUNTRY_ID, CNTRY_RES_ID and R_CNT_ID,
                    // M1_IND 1, UPDATE_BY cut to 6 characters, C_BY with the full user id, and
                    // gstGmttime as both UPDATE_DT and C_DT. An update sets DOB, document, title,
                    // address, phones, e-mail and salutation only when they have values, so blanks
                    // keep stored data. It always rewrites names, country, segment, guest type,
                    // card, loyalty, green tax and the wsGW* lines.
                    if (!gstFound)
                        cmdGst.CommandText = "INSERT INTO FO_GUEST(COMPANY_ID,GUEST_ID,GUEST_TITLE_ID,GUEST_NM,O1_NM,P1_NM,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,RES_TEL,EMAIL,LANG_ID,MARK_SEGMENT_ID,GUEST_TY_ID,GEND_ID,CNTRY_RES_ID,UPDATE_BY,UPDATE_DT,CR_G_ID,M1_IND,DOB,DOC_TY_ID,PASS_NO,O_A4,MOBILE,OFF_TEL,G_S,B1_ID,C1_ID,GUEST_STATUS,GUEST_PARTY_ID,C_TY,C_NO,C_E,C_BY,C_DT,D1_ID,GRTX_IND,O_A1,O_A2,O_A3,O_A5,O_A6,O_A7,R_CNT_ID)" +
                            " VALUES(@GstCompanyId,@GuestId,@TitleId,@GuestNm,@FirstNm,@LastNm,@Add1,@Add2,@Add3,@Place,@PinCd,@CountryId,@ResTel,@Email,@LangId,@MarkSeg,@GuestTy,@Gender,@CountryId,LEFT(@UserId,6)," + gstGmttime + ",@CrGid,1,@Dob,@DocTy,@DocNo,@Prof,@Mobile,@OffTel,@Sal,@Binst,@Bsrc,@GuestSta,@PartyId,@CardTy,@CardNo,@CardExp,@UserId," + gstGmttime + ",@Loyalty,@GreenTax,@OA1,@OA2,@OA3,@OA5,@OA6,@OA7,@CountryId)";
                    else
                        cmdGst.CommandText = "UPDATE FO_GUEST SET M1_IND=1,GUEST_NM=@GuestNm,O1_NM=@FirstNm,P1_NM=@LastNm" +
                            (wsProf != "" ? ",O_A4=@Prof" : "") + (crResGuest[i].gsDob != DateTime.MinValue ? ",DOB=@Dob" : "") + (wsDocTy != "" ? ",DOC_TY_ID=@DocTy" : "") + (wsDocNo != "" ? ",PASS_NO=@DocNo" : "") +
                            (wsGtit != "" ? ",GUEST_TITLE_ID=@TitleId" : "") + ",CNTRY_RES_ID=@CountryId" + (wsGa1 != "" ? ",ADD1=@Add1" : "") + (wsGa2 != "" ? ",ADD2=@Add2" : "") + (wsGa3 != "" ? ",ADD3=@Add3" : "") +
                            (wsGcity != "" ? ",PLACE=@Place" : "") + (wsGzip != "" ? ",PIN_CD=@PinCd" : "") + (wsGmob != "" ? ",RES_TEL=@ResTel" : "") + (wsGeml != "" ? ",EMAIL=@Email" : "") +
                            ",COUNTRY_ID=@CountryId,R_CNT_ID=@CountryId" + (wsGrtel != "" ? ",MOBILE=@Mobile" : "") + (wsGotel != "" ? ",OFF_TEL=@OffTel" : "") + (wsG_Sal != "" ? ",G_S=@Sal" : "") +
                            ",MARK_SEGMENT_ID=@MarkSeg,GUEST_TY_ID=@GuestTy,B1_ID=@Binst,C1_ID=@Bsrc,GUEST_STATUS=@GuestSta,GUEST_PARTY_ID=@PartyId,C_TY=@CardTy,C_NO=@CardNo,C_E=@CardExp" +
                            ",UPDATE_BY=@UserId,UPDATE_DT=" + gstGmttime + ",D1_ID=@Loyalty,GRTX_IND=@GreenTax,O_A1=@OA1,O_A2=@OA2,O_A3=@OA3,O_A5=@OA5,O_A6=@OA6,O_A7=@OA7" +
                            " WHERE COMPANY_ID=@GstCompanyId AND GUEST_ID=@GuestId";
                    cmdGst.ExecuteNonQuery();
                }
            }
            catch (Exception Ex)
            {
                // Any failure, such as a missing MST_INST_CONT row or a bad id conversion, is
                // logged and returned as the same message a missing counter gives. Callers must
                // therefore test the returned string; there is no exception to catch.
                try
                {
                    ClsDataBaseLog objLogFb = new ClsDataBaseLog();
                    objLogFb.fnCreateLogtoDB(Ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception ex2)
                {
                }
                return "Can't create Guest Id";
            }
            // An empty string means every guest was written.
            return "";
        }

        /// <summary>
        /// Returns at most length characters and treats null as empty: Left("Harbourview", 5) gives
        /// "Harbo".
        /// </summary>
        private static string Left(string value, int length)
        {
            value = value ?? "";
            return value.Length > length ? value.Substring(0, length) : value;
        }

        private string fnAddResParam(SqlCommand cmdTran, string value)
        {
            string name = "@p" + cmdTran.Parameters.Count;
            cmdTran.Parameters.AddWithValue(name, value ?? string.Empty);
            return name;
        }

        /// <summary>
        /// Hands out the next serial for a transaction type. It reads the FO_Trn_Type row with
        /// UPDLOCK and HOLDLOCK, so inside a transaction another caller cannot read the same value
        /// before this one ends. It then adds one, writes the value back and returns it: TRN_SNO 41
        /// becomes 42, and 42 is returned. With no row, nothing is updated and 0 is returned.
        /// </summary>
        private long FOTrnSno(string Trn_Type_Id, SqlCommand cmdTran, string strCommonCmpId)
        {
            long wFOTrnSno = 0;
            String strSql = " Select *  from FO_Trn_Type with (UPDLOCK, HOLDLOCK) where Company_ID = '" + strCommonCmpId + "' and  Upper(Trn_Ty_Id) = '" + Trn_Type_Id.ToUpper().Trim() + "'";
            cmdTran.CommandText = strSql;
            // The adapter runs the SELECT through cmdTran, so it uses the same connection and any
            // transaction on it. CommandText is then replaced by the UPDATE.
            SqlDataAdapter adapBook = new SqlDataAdapter(cmdTran);
            DataSet dsTrnType = new DataSet();
            adapBook.Fill(dsTrnType);
            if (dsTrnType.Tables[0].Rows.Count != 0)
            {
                // Only the first matching row counts. A NULL Trn_Sno makes Convert.ToInt64 throw,
                // and with no catch here the error reaches the caller.
                wFOTrnSno = Convert.ToInt64(dsTrnType.Tables[0].Rows[0]["Trn_Sno"]);
                wFOTrnSno = wFOTrnSno + 1;
                
                strSql = " Update FO_Trn_Type Set  TRN_Sno = " + wFOTrnSno + " Where  Company_ID = '"+ strCommonCmpId +"' And Upper(Trn_Ty_ID) = '" + Trn_Type_Id.ToUpper().Trim() + "' ";
                cmdTran.CommandText = strSql;
                cmdTran.ExecuteNonQuery();
                
            }
            if (wFOTrnSno == 0) return 0;
            return wFOTrnSno;

        }

        /// <summary>
        /// Returns a time as "HH:mm". GreenwichMeanTime builds a SQL time expression for
        /// crCompanyID, a SELECT on cmdTran evaluates it, and the last three characters are
        /// dropped, so "14:05:33" becomes "14:05". The room-position methods call it when a start
        /// or end time is blank.
        /// </summary>
        private string fnGetTime(SqlCommand cmdTran)
        {
            GreenwichMeanTime clsGMT = new GreenwichMeanTime();
            string sLocalTime = clsGMT.fnGetGMTTime(this.crCompanyID, this.crConString, "1");
            string xSpace = "";
            string sGmtTime = clsGMT.fnGetGMT(GreenwichMeanTime.wGMT.wHHMMSS, sLocalTime, ref xSpace);
            cmdTran.CommandText = "SELECT " + sGmtTime;
            string sysTm = Convert.ToString(cmdTran.ExecuteScalar());

            sysTm = sysTm.Remove(sysTm.Length - 3);//ss in format HH:mm:ss
            return sysTm;
        }

        /// <summary>
        /// Deletes the FO_ROOM_POS rows of one reservation and status for the given Trn_Ind, or for
        /// 1 when cTrnInd is blank. When cTrnInd is exactly "1", it also reads the reservation's
        /// Block_SNo. For mode "C" with a block found, it deletes that block's status G rows and
        /// sets its FO_ROOM_BLOCK row to BLOCK_STATUS 9 with a fixed narration. Returns true, or
        /// logs and rethrows.
        /// </summary>
        private bool fnRoomPosDelete(string cCompanyID, string cStatus, string cRoomReserveNo, string cTrnInd, string cMode, SqlCommand cmdTran)
        {
            string cs = string.Empty;
            try
            {
                cs = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = '" + cCompanyID.Trim() + "' AND Upper(STATUS_IND) = '" +
                cStatus.ToUpper().Trim() + "' AND Upper(ROOM_RESERVE_NO) = '" + cRoomReserveNo.ToUpper().Trim() + "'";
                // A non-numeric cTrnInd makes Convert.ToInt32 throw before anything is deleted.
                // The later test compares cTrnInd untrimmed, so " 1" deletes the Trn_Ind 1 rows
                // but skips the block step.
                if (cTrnInd.Trim() != "") cs = cs + " And Trn_Ind = " + Convert.ToInt32(cTrnInd) + ""; else cs = cs + " And Trn_Ind = 1";
                cmdTran.CommandText = cs;
                cmdTran.ExecuteNonQuery();

                if (cTrnInd == "1")
                {
                    string wsReBlkNo = string.Empty;
                    //Getting Block Number against Reservation Number
                    cs = "select Block_SNo from FO_RESERVE  WHERE COMPANY_ID = '" + cCompanyID.Trim() + "' AND Reserve_No=" + cRoomReserveNo;
                    cmdTran.CommandText = cs;
                    wsReBlkNo = Convert.ToString(cmdTran.ExecuteScalar());

                    string wReference = "Cancelled by Dranovia";

                    // A NULL or missing Block_SNo converts to "" and skips the block step, and any
                    // mode other than "C" skips it too.
                    if (wsReBlkNo != "" && cMode.Trim() == "C")//Calcel Request
                    {
                        cs = "Delete from FO_ROOM_POS where COMPANY_ID = '" + cCompanyID.Trim() + "' AND status_Ind='G' AND Reg_Block_NO=" + Convert.ToInt32(wsReBlkNo);
                        cmdTran.CommandText = cs;
                        cmdTran.ExecuteNonQuery();
                        // This update filters on the instance's crCompanyID while the deletes use
                        // the cCompanyID argument, so both must name the same company for the
                        // block row to be found.
                        cs = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION='" + wReference + "' WHERE COMPANY_ID='" + crCompanyID.Trim() + "' AND Reserve_No=" + cRoomReserveNo + " AND BLOCK_SNO=" + Convert.ToInt32(wsReBlkNo);
                        cmdTran.CommandText = cs;
                        cmdTran.ExecuteNonQuery();
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                // LogErr receives a summary joined with <br> before the error is logged and
                // rethrown.
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog clsDataBaseLog = new ClsDataBaseLog();
                    clsDataBaseLog.fnCreateLogtoDB(ex.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception lx)
                {

                }
                throw new Exception(ex.Message + ex.StackTrace);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Runs the same first delete as fnRoomPosDelete, but matches cRoomReserveNo against
        /// REG_BLOCK_NO instead of ROOM_RESERVE_NO, and has no block step.
        /// </summary>
        private bool fnRoomPosDeleteForTrvAgent_Backup(string cCompanyID, string cStatus, string cRoomReserveNo, string cTrnInd, string cMode, SqlCommand cmdTran)
        {
            string cs = string.Empty;
            try
            {
                cs = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = '" + cCompanyID.Trim() + "' AND Upper(STATUS_IND) = '" +
                cStatus.ToUpper().Trim() + "' AND Upper(REG_BLOCK_NO) = '" + cRoomReserveNo.ToUpper().Trim() + "'";
                if (cTrnInd.Trim() != "") cs = cs + " And Trn_Ind = " + Convert.ToInt32(cTrnInd) + ""; else cs = cs + " And Trn_Ind = 1";
                cmdTran.CommandText = cs;
                cmdTran.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog clsDataBaseLog = new ClsDataBaseLog();
                    clsDataBaseLog.fnCreateLogtoDB(ex.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception lx)
                {

                }
                throw new Exception(ex.Message + ex.StackTrace);
            }
            finally
            {
            }
        }



        /// <summary>
        /// Writes one FO_RM_BLK_POS row per day for block cRegBlockNo, with the negated room count
        /// in ROOM and cTrnInd as TRN_TYPE. Returns true, or logs and rethrows.
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo,
        string cTrnInd, string cWLInd, SqlCommand cmdTran)
        {
            bool wlRetVal = false;
            DateTime wlDate, wlEDt;
            string xdbs = string.Empty;
            string Ms = string.Empty;
            string RMs = string.Empty;
            Int16 Nos = 0;
            string Rps = string.Empty;
            string Rps1 = string.Empty;
            string id = "";
            short wUpdSts = 0;
            string xNos = string.Empty;

            wlDate = cFromDt;
            // The end date moves back a day when it is after the start, so a stay from the 10th to
            // the 13th writes rows for the 10th, 11th and 12th. An equal or earlier end date still
            // writes one row, for the start date.
            if (cToDt > cFromDt)
            {
                cToDt = cToDt.AddDays(-1);
            }
            int iAry = cRooms;

            try
            {
                TimeSpan ssDays;

                ssDays = cToDt - cFromDt;
                int loopDay = Convert.ToInt32(ssDays.TotalDays.ToString().Replace('-', ' '));
                int iLoop = 0;
                // The do-while with <= runs TotalDays + 1 times for a whole-day span: a 2-day
                // difference after the shift gives iLoop 0, 1 and 2.
                do
                {
                    string sql = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                    // RES_RM_TY, taken from wsRmty, is added when wsFlxiRmTy is set, and A_IND 1
                    // is added when wsOvrBlkBk is 1. The column part and the value part test the
                    // same conditions in the same order, so they stay aligned.
                    if (wsFlxiRmTy.Trim() != "") sql = sql + ",RES_RM_TY";
                    if (wsOvrBlkBk == 1) sql = sql + ",A_IND";
                    // cRoomReserveNo goes in unquoted and must be numeric text. The room count is
                    // written as a negative literal, so cRooms 2 gives -2.
                    sql = sql + ")values('" + cCompanyID + "','" + cRegBlockNo + "','" + csDate.wFormatDate(wlDate, csDate.wDateFormat.cYearMMDD, false) + "','" + cRoomType + "','" + cTrnInd + "'," + cRoomReserveNo + ",-" + cRooms + "";
                    if (wsFlxiRmTy.Trim() != "") sql = sql + ",'" + wsRmty + "'";
                    if (wsOvrBlkBk == 1) sql = sql + ",1";
                    sql = sql + ")";
                    cmdTran.CommandText = sql;
                    cmdTran.ExecuteNonQuery();
                    wlDate = wlDate.AddDays(1);
                    iLoop = iLoop + 1;
                } while (iLoop <= ssDays.TotalDays);
                return true;
            }
            catch (Exception ex)
            {
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog clsDataBaseLog = new ClsDataBaseLog();
                    clsDataBaseLog.fnCreateLogtoDB(ex.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception lx)
                {

                }
                throw new Exception(ex.Message + ex.StackTrace);
            }
            finally
            {
            }
        }

        /// <summary>
        /// This Function creates entries only in FO_ROOM_POS
        /// </summary>
        private bool fnFORoomPosCreateAgnstBlkNew(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, Int16 cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo,
                                                            string cTrnInd, string cStartTm, string cEndTm, string cWLInd, SqlCommand cmdTran)
        {
            bool wlRetVal = false;
            DateTime wlDate, DtSysDt;
            string wsSIOInd = string.Empty;
            string Ms = string.Empty;
            Int16 Nos = 0;
            string Rps = string.Empty;

            try
            {
                // Days before FO_CONTROL.CUR_DT are not written. The loop starts at cFromDt when
                // it is after that date, otherwise at the control date, and stops before cToDt.
                // With control date the 5th, a stay from the 8th to the 11th writes the 8th, 9th
                // and 10th, and a stay from the 2nd to the 7th writes the 5th and 6th. With no
                // FO_CONTROL row the method returns false and writes nothing.
                string sql = "SELECT CONVERT(VARCHAR, CUR_DT,111) FROM FO_CONTROL WHERE COMPANY_ID = '" + cCompanyID.Trim() + "'";
                cmdTran.CommandText = sql;
                string cDate = Convert.ToString(cmdTran.ExecuteScalar());
                if (cDate != "")
                { DtSysDt = Convert.ToDateTime(cDate); }
                else
                { return false; }

                TimeSpan tsDate = cFromDt - DtSysDt;

                // Convert.ToInt32 rounds the day difference, so a cFromDt half a day or less after
                // the control date counts as not after it.
                if (Convert.ToInt32(tsDate.TotalDays) > 0)
                {
                    wlDate = cFromDt;
                }
                else
                {
                    wlDate = DtSysDt;
                }

                TimeSpan ssDays;

                string wsStTm, wsEdTm;

                ssDays = cToDt - wlDate;
                int loopDay = Convert.ToInt32(ssDays.TotalDays.ToString().Replace('-', ' '));
                int iLoop;
                iLoop = 0;

                Int16 iRec;
                iRec = 0;


                string Str = "";
                Hashtable Hat = null;

                do
                {

                    // The given start and end times apply only on a day whose DateTime text, time
                    // included, equals cFromDt or cToDt; other days run from 00:00 to 23:59. When
                    // the start has moved to the control date, the first written day uses 00:00.
                    if (cFromDt.ToString().Trim() != wlDate.ToString().Trim()) wsStTm = "00:00"; else wsStTm = cStartTm.Trim();
                    if (cToDt.ToString().Trim() != wlDate.ToString().Trim()) wsEdTm = "23:59"; else wsEdTm = cEndTm.Trim();

                    Int16 wtTrnInd;
                    if (cTrnInd.Trim() != "") wtTrnInd = Convert.ToInt16(cTrnInd); else wtTrnInd = 1;

                    string sTim;

                    // A blank time is replaced by fnGetTime, and the colon becomes a dot, so
                    // "14:30" is stored as 14.30.
                    if (wsStTm.Trim() != "") sTim = wsStTm.Replace(":", "."); else sTim = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    string sTim1;

                    if (wsEdTm.Trim() != "") sTim1 = wsEdTm.Replace(":", "."); else sTim1 = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    // SR_NO is one above the highest value among status A, Trn_Ind 6 rows for this
                    // date, room type and reservation, or 1 when there are none. This filter does
                    // not use cStatus or cTrnInd. Rows still buffered in Rps are not seen, but
                    // every buffered row has a different date.
                    Str = "Select Max(Sr_No) From FO_ROOM_POS Where Company_Id = '" + crCompanyID + "' And Status_Dt = '" + wsInit.csDate.wFormatDate(wlDate, csDate.wDateFormat.cYearMMDD) + "' And Room_Ty_Id = '" +
                    cRoomType.Trim() + "' And Status_Ind = 'A' And Room_Reserve_No = '" + cRoomReserveNo.Trim() + "' And Trn_Ind = 6";
                    cmdTran.CommandText = Str;
                    Ms = Convert.ToString(cmdTran.ExecuteScalar());

                    if (Ms.Trim() == "") Ms = "0";
                    Ms = Convert.ToString(Convert.ToInt16(Ms) + 1);

                    if (Ms.Trim() != "") Nos = Convert.ToInt16(Ms); else Nos = 0;
                    String xRmNo = "";

                    // Codes 7, 6 and 5 map to 1, 2 and empty; empty becomes NULL in W_IND, and any
                    // other value is kept. cWLInd itself is rewritten, which has no effect on
                    // later days because the mapped values are not mapped again.
                    if (cWLInd == "7")
                    {
                        cWLInd = "1";
                    }
                    if (cWLInd == "6")
                    {
                        cWLInd = "2";
                    }
                    if (cWLInd == "5")
                    {
                        cWLInd = ""; //for Any Reservation
                    }
                    if (cWLInd.Trim() != "") xRmNo = cWLInd.ToString(); else xRmNo = "NULL";

                    // Each day gets a fresh Hashtable of column/value pairs. Insert_DataBulk
                    // receives it with Rps, and the text it returns replaces Rps, which builds up
                    // until it is sent.
                    Hat = new Hashtable();

                    Hat.Add("COMPANY_ID", cCompanyID);
                    Hat.Add("STATUS_DT", csDate.wFormatDate(wlDate, csDate.wDateFormat.cYearMMDD));
                    Hat.Add("ROOM_TY_ID", cRoomType.Trim());
                    Hat.Add("STATUS_IND", cStatus.Trim());
                    Hat.Add("ROOM_RESERVE_NO", cRoomReserveNo.Trim());
                    Hat.Add("#ROOMS", cRooms.ToString().Trim());
                    Hat.Add("#TRN_IND", wtTrnInd);
                    Hat.Add("IN_OUT_IND", wsSIOInd);
                    Hat.Add("#REG_BLOCK_NO", cRegBlockNo.ToString().Trim());
                    Hat.Add("#START_TM", sTim);
                    Hat.Add("#END_TM", sTim1);
                    Hat.Add("SR_NO", Nos);
                    Hat.Add("#W_IND", xRmNo);


                    Rps = clsCommonData.Insert_DataBulk("FO_ROOM_POS", Hat, Rps);

                    // The buffer is sent when iRec reaches 100 or on the last day. For a 3-day
                    // span, iLoop 0 and 1 only add to the buffer, and iLoop 2 meets 2 >= 3 - 1 and
                    // sends all three inserts. A 1-day span sends at iLoop 0.
                    if (iRec == 100 || iLoop >= ssDays.TotalDays - 1)
                    {
                        String xDbStr;
                        xDbStr = "";
                        xDbStr = Rps + ";";
                        if (xDbStr != "")
                        {
                            cmdTran.CommandText = xDbStr;
                            cmdTran.ExecuteNonQuery();
                        }
                        iRec = 0;
                        Rps = "";
                    }
                    wlDate = wlDate.AddDays(1);
                    iRec++;

                    iLoop = iLoop + 1;
                } while (iLoop < ssDays.TotalDays);

                return true;
            }
            catch (Exception ex)
            {
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog clsDataBaseLog = new ClsDataBaseLog();
                    clsDataBaseLog.fnCreateLogtoDB(ex.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception lx)
                {

                }
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// This Function creates entries only in FO_ROOM_POS
        /// </summary>
        private bool fnFORoomPosCreateAgnstBlkReverseEntry(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, Int16 cRooms, string cRoomType,
                                                string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cStartTm, string cEndTm, string cWLInd, SqlCommand cmdTran, Int64 BlockNumber)
        {
            bool wlRetVal = false;
            DateTime wlDate, DtSysDt;
            string wsSIOInd = string.Empty;
            string Ms = string.Empty;
            Int16 Nos = 0;
            string Rps = string.Empty;

            try
            {
                // Deletes the Trn_Ind 6 FO_ROOM_POS rows for this room type and status whose
                // Room_Reserve_No is BlockNumber and reg_block_no is cRoomReserveNo. It then
                // inserts one row per day like fnFORoomPosCreateAgnstBlkNew, with those two values
                // in the same columns. Rows are executed one at a time, W_IND is always NULL, and
                // with no FO_CONTROL row it returns false before deleting anything.
                string sql = "SELECT CONVERT(VARCHAR, CUR_DT,111) FROM FO_CONTROL WHERE COMPANY_ID = '" + cCompanyID.Trim() + "'";
                cmdTran.CommandText = sql;
                string cDate = Convert.ToString(cmdTran.ExecuteScalar());
                if (cDate != "")
                { DtSysDt = Convert.ToDateTime(cDate); }
                else
                { return false; }

                TimeSpan tsDate = cFromDt - DtSysDt;

                if (Convert.ToInt32(tsDate.TotalDays) > 0)
                {
                    wlDate = cFromDt;
                }
                else
                {
                    wlDate = DtSysDt;
                }

                // The delete has no date filter, so rows dated before the control date are removed
                // as well, while the inserts below start at the later of cFromDt and the control
                // date. cRoomReserveNo and BlockNumber are placed unquoted and must be numeric.
                sql = "Delete From FO_ROOM_POS Where Company_Id = '" + crCompanyID + "'  And Room_Ty_Id = '" + cRoomType.Trim() + "' And Status_Ind = '" + cStatus + "' And Room_Reserve_No = " + BlockNumber + " And Trn_Ind = 6 and reg_block_no=" + cRoomReserveNo.Trim();
                cmdTran.CommandText = sql;
                cmdTran.ExecuteNonQuery();

                TimeSpan ssDays;

                string wsStTm, wsEdTm;

                ssDays = cToDt - wlDate;
                int loopDay = Convert.ToInt32(ssDays.TotalDays.ToString().Replace('-', ' '));
                int iLoop;
                iLoop = 0;

                Int16 iRec;
                iRec = 0;


                string Str = "";
                Hashtable Hat = null;

                do
                {

                    // The time rules match fnFORoomPosCreateAgnstBlkNew: given times apply only on
                    // the day matching cFromDt or cToDt, blank times come from fnGetTime, and
                    // colons become dots.
                    if (cFromDt.ToString().Trim() != wlDate.ToString().Trim()) wsStTm = "00:00"; else wsStTm = cStartTm.Trim();
                    if (cToDt.ToString().Trim() != wlDate.ToString().Trim()) wsEdTm = "23:59"; else wsEdTm = cEndTm.Trim();

                    Int16 wtTrnInd;
                    if (cTrnInd.Trim() != "") wtTrnInd = Convert.ToInt16(cTrnInd); else wtTrnInd = 1;

                    string sTim;

                    if (wsStTm.Trim() != "") sTim = wsStTm.Replace(":", "."); else sTim = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    string sTim1;

                    if (wsEdTm.Trim() != "") sTim1 = wsEdTm.Replace(":", "."); else sTim1 = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    // SR_NO counts status A, Trn_Ind 6 rows under BlockNumber for the date,
                    // including rows of other reservations under the same block. Each insert runs
                    // before the next day's query, and every day has its own date, so one call
                    // does not reuse a number.
                    Str = "Select Max(Sr_No) From FO_ROOM_POS Where Company_Id = '" + crCompanyID + "' And Status_Dt = '" + wsInit.csDate.wFormatDate(wlDate, csDate.wDateFormat.cYearMMDD) + "' And Room_Ty_Id = '" + cRoomType.Trim() + "' And Status_Ind = 'A' And Room_Reserve_No = '" + BlockNumber + "' And Trn_Ind = 6";
                    cmdTran.CommandText = Str;
                    Ms = Convert.ToString(cmdTran.ExecuteScalar());

                    if (Ms.Trim() == "") Ms = "0";
                    Ms = Convert.ToString(Convert.ToInt16(Ms) + 1);

                    if (Ms.Trim() != "") Nos = Convert.ToInt16(Ms); else Nos = 0;
                    String xRmNo = "NULL";
                    Hat = new Hashtable();

                    Hat.Add("COMPANY_ID", cCompanyID);
                    Hat.Add("STATUS_DT", csDate.wFormatDate(wlDate, csDate.wDateFormat.cYearMMDD));
                    Hat.Add("ROOM_TY_ID", cRoomType.Trim());
                    Hat.Add("STATUS_IND", cStatus.Trim());
                    Hat.Add("ROOM_RESERVE_NO", BlockNumber);
                    Hat.Add("#ROOMS", cRooms.ToString().Trim());
                    Hat.Add("#TRN_IND", wtTrnInd);
                    Hat.Add("IN_OUT_IND", wsSIOInd);
                    Hat.Add("#REG_BLOCK_NO", cRoomReserveNo.Trim());
                    Hat.Add("#START_TM", sTim);
                    Hat.Add("#END_TM", sTim1);
                    Hat.Add("SR_NO", Nos);
                    Hat.Add("#W_IND", xRmNo);


                    Rps = clsCommonData.Insert_DataBulk("FO_ROOM_POS", Hat, Rps);

                    // Each day's insert runs at once and Rps is reset. A failure partway through
                    // leaves the earlier days' rows, and the delete, in place unless the caller
                    // rolls back.
                    cmdTran.CommandText = Rps;
                    cmdTran.ExecuteNonQuery();
                    Rps = "";
                    wlDate = wlDate.AddDays(1);
                    iRec++;

                    iLoop = iLoop + 1;
                } while (iLoop < ssDays.TotalDays);

                return true;
            }
            catch (Exception ex)
            {
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog clsDataBaseLog = new ClsDataBaseLog();
                    clsDataBaseLog.fnCreateLogtoDB(ex.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception lx)
                {

                }
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }



    }
}
