/*
 * Finds or creates a guest row in FO_GUEST for each entry of crResGuest, running every statement
 * through the caller's cmdTran so that all of them share its connection and any transaction
 * attached to it. It first reads MST_INST_CONT to choose the company key _VirtualDomain, reads
 * e4_ind to decide whether card data is stored, and builds the timestamp expression ssql10 that
 * every write reuses. For each guest it masks and encrypts the card number, resolves country and
 * title ids, and searches for an existing row by name plus mobile and/or email. A match is
 * overwritten in place; otherwise a new id from FOTrnSno is checked, written back to FO_Trn_Type
 * and inserted. The class's ws* fields carry values between these steps and from one guest to the
 * next, and the method returns "" on success or the exception message after logging it.
 */
#region Directives

using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Serialization;
using CommonFunction;
using EncryptDecypt;
using wsInit;

#endregion

namespace ChannelManagerLib
{
    public partial class clsBookingDEDGE
    {
        #region "Function To Create Guest"

        /// <summary>
        /// Escapes text for a single-quoted SQL literal by doubling each apostrophe, so "it's"
        /// becomes "it''s". A null comes back as null, and C# string concatenation treats it as
        /// empty text, so the query ends up with ''.
        /// </summary>
        private static string fnSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Handles the entries of crResGuest in order against the shared command. Any exception
        /// outside the inner try blocks ends the loop, is logged, and its message is returned, so
        /// guests after the failing one are not written. The method reads fields the caller sets
        /// (crCompanyID, crGdsCode, crConString, crUser, crResGuest and the ws* values) and
        /// overwrites several of them as it runs.
        /// </summary>
        private string CreateGuest(SqlCommand cmdTran, GreenwichMeanTime objGlobTime)
        {
            #region "Data Declaration"

            string _Query, _Sql;
            bool _Exists = false;
            string _GuestId = "";
            // Fixed company key that replaces the company id when both MST_INST_CONT flags are on.
            string _Domain = "WS";
            string _VirtualDomain = "";
            DataTable _dtable = new DataTable();
            SqlDataAdapter adap;
            string guestEmail = "";
            string guestMobile = "";
            string CompanyId = crCompanyID;
            // Copies crUser into the CRSUserID field, which is written as the updating and
            // creating user; Update_By cuts it to 6 characters with LEFT.
            CRSUserID = crUser;
            // Holds the SQL keyword NULL as text, spliced unquoted wherever a value is absent. It
            // is never null, so every "_DMN == null" test below yields _DMN itself.
            string _DMN = "NULL";
            int _flag = 0;
            int _F1_ind = 0;
            bool gblnNoGuestId = false;
            string cardHolderName = "";
            string sEncrypted = "";
            string _wsLoyalty = "";
            string _wsGreentax = "";

            #endregion

            try
            {
                // Only the first row is used, and ISNULL turns missing flags into 0. If the table
                // has no rows, Rows[0] throws and the outer catch returns the error.
                _Query = "SELECT ISNULL(C1_IND,0) AS C1_IND, ISNULL(J1_IND,0) AS J1_IND FROM MST_INST_CONT";
                DataTable dtCont = new DataTable();
                cmdTran.CommandText = _Query;
                // The reader is loaded completely into dtCont before cmdTran is given its next
                // statement.
                SqlDataReader dr = cmdTran.ExecuteReader();
                dtCont.Load(dr);

                // Convert.ToInt16 parses the trimmed text. Any value other than 1 in either flag
                // leads to the company-id branch.
                _flag = Convert.ToInt16(dtCont.Rows[0]["C1_IND"].ToString().Trim());
                _F1_ind = Convert.ToInt16(dtCont.Rows[0]["J1_IND"].ToString().Trim());

                // With both C1_IND and J1_IND equal to 1, every guest lookup, insert and update
                // uses "WS" as Company_ID. Flags 1 and 0, for example, make _VirtualDomain equal
                // crCompanyID.
                if (_flag == 1 && _F1_ind == 1)
                {
                    _VirtualDomain = _Domain;
                }
                else
                {
                    _VirtualDomain = CompanyId;
                }

                try
                {
                    // Reads E_ID for this company and channel into e4_ind; later, card columns get
                    // real values only when it is "1". A missing row gives null, which
                    // Convert.ToString turns into "". If the query throws, the error is ignored
                    // and e4_ind keeps its earlier value.
                    crSql =
                        "SELECT ISNULL(E_ID,'') AS E_ID FROM YYINTM0105 WHERE COMPANY_ID='" + crCompanyID + "' AND CM_ID='" +
                        crGdsCode + "'";
                    cmdTran.CommandText = crSql;
                    e4_ind = Convert.ToString(cmdTran.ExecuteScalar());
                }
                catch (Exception ex)
                {
                }
                string strDateFormat = "";
                // gt is the current time for _VirtualDomain, and fnGetGMT turns it into ssql10.
                // That text is spliced unquoted into Update_Dt, C_DT and UPDATE_DT, so it must
                // already be valid SQL.
                string gt = objGlobTime.fnGetGMTTime(_VirtualDomain, crConString, "1");
                string ssql10 = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.TMODE, gt, ref strDateFormat);

                int m = 0;
                // An empty crResGuest skips the loop, and the method returns "" without writing
                // anything.
                for (m = 0; m < crResGuest.Length; m++)
                {
                    // Per-guest values are reset on each pass. Card fields are cleared only from
                    // the second guest on, so the first guest starts with whatever wsCctype,
                    // wsCcnum and wsCcexp held on entry.
                    gblnNoGuestId = false;
                    guestMobile = "";
                    guestEmail = "";
                    if (m > 0)
                    {
                        wsCctype = "";
                        wsCcnum = "";
                        wsCcexp = "";
                        cardHolderName = "";
                    }

                    // guestMobile and guestEmail are trimmed copies, left empty when the channel
                    // sent null. They choose which match query is built, and guestMobile is also
                    // stored in the Mobile column.
                    if (crResGuest[m].gsTelRes != null)
                        guestMobile = crResGuest[m].gsTelRes.Trim();
                    if (crResGuest[m].gsEmail1 != null)
                        guestEmail = crResGuest[m].gsEmail1.Trim();

                    try
                    {
                        // The card type is cut to 6 characters and the number to 20. The expiry is
                        // taken only when non-empty, the holder name whenever it is non-null.
                        if (crResGuest[m].gsCardType != null)
                        {
                            wsCctype = crResGuest[m].gsCardType;

                            if (wsCctype.Length > 6)
                                wsCctype = wsCctype.Substring(0, 6);
                        }

                        if (crResGuest[m].gsCardNo != null)
                        {
                            wsCcnum = crResGuest[m].gsCardNo;

                            if (wsCcnum.Length > 20)
                                wsCcnum = wsCcnum.Substring(0, 20);
                        }

                        if (crResGuest[m].gsCardExp != null && crResGuest[m].gsCardExp != "")
                        {
                            wsCcexp = crResGuest[m].gsCardExp;
                        }

                        if (crResGuest[m].gsCardHolderName != null)
                        {
                            cardHolderName = crResGuest[m].gsCardHolderName;
                        }

                        ClsEncryptDecrypt objDec = new ClsEncryptDecrypt();
                        string s = wsCcnum;
                        string sString = "";
                        int iLen = 0;
                        sEncrypted = "";
                        // The full number is encrypted into sEncrypted, and wsCcnum is replaced by
                        // a mask that shows only the last four characters. "1234567890123456"
                        // gives iLen 12 and becomes "************3456". A number of four
                        // characters or fewer is kept unmasked but still encrypted; an empty
                        // number leaves sEncrypted empty.
                        if (s.Length > 0)
                        {
                            if (s.Length > 4)
                            {
                                iLen = s.Length - 4;
                                s = s.Substring(iLen, 4);
                                for (int i = 0; i < iLen; i++)
                                {
                                    sString += "*";
                                }
                                s = sString + s;
                            }
                            sEncrypted = objDec.fnEncrypt(wsCcnum, "ENGLISH");
                            // Keeps only the text before the first '\0' in the encrypted result,
                            // dropping any trailing null characters.
                            sEncrypted = sEncrypted.Split('\0')[0];
                            wsCcnum = s;
                        }
                    }
                    catch (Exception Ex)
                    {
                        // On any card-handling error the number is blanked, so C_NO is written as
                        // NULL, and the error is logged. A failure while logging is ignored.
                        wsCcnum = "";
                        try
                        {
                            //Error Log
                            ClsDataBaseLog errLog = new ClsDataBaseLog();
                            errLog.fnCreateLogtoDB(Ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null,
                                null, null, null, null);
                        }
                        catch (Exception Exc)
                        {
                        }
                    }

                    //Get Gusest Title Form Title Name
                    try
                    {
                        // wsGtit is overwritten only when gsTitle is non-null. A later guest
                        // without a title therefore starts from the value the previous pass left,
                        // which by then is a resolved title id.
                        if (crResGuest[m].gsTitle != null)
                        {
                            wsGtit = crResGuest[m].gsTitle;
                        }
                    }
                    catch (Exception Ex)
                    {
                    }
                    if (crResGuest[m].gsCountry != null)
                    {
                        if (crResGuest[m].gsCountry.Trim() != "")
                        {
                            // The length is measured before trimming, but the value looked up is
                            // trimmed. "US" searches ISO_CD2, while " US" has length 3 and
                            // searches ISO_CD3 for "US"; any other length is matched against
                            // COUNTRY_NM. No matching row leaves wsGcntr as "".
                            int iCntr = crResGuest[m].gsCountry.Length;
                            if (iCntr == 2)
                                crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD2='" +
                                        fnSqlText(crResGuest[m].gsCountry.Trim()) + "'";
                            else if (iCntr == 3)
                                crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD3='" +
                                        fnSqlText(crResGuest[m].gsCountry.Trim()) + "'";
                            else
                                crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE COUNTRY_NM='" +
                                        fnSqlText(crResGuest[m].gsCountry.Trim()) + "'";
                            cmdTran.CommandText = crSql;
                            wsGcntr = Convert.ToString(cmdTran.ExecuteScalar());
                        }
                        else
                            wsGcntr = fnGetCountryID(cmdTran);
                    }
                    else
                        wsGcntr = fnGetCountryID(cmdTran);

                    // Nationality prefers a non-blank gsNation and otherwise falls back to the
                    // resolved country id.
                    if (crResGuest[m].gsNation != null)
                    {
                        if (crResGuest[m].gsNation.Trim() != "")
                            wsGNat = crResGuest[m].gsNation;
                        else
                            wsGNat = wsGcntr;
                    }
                    else
                        wsGNat = wsGcntr;

                    // Whatever the branch above chose, nationality is replaced by the country id,
                    // so wsGNat is empty exactly when wsGcntr is.
                    wsGNat = wsGcntr; //chck Nation is Not coming from channel

                    // Builds the duplicate search within _VirtualDomain. With both mobile and
                    // email present, either may match (OR); with one present, that one must match.
                    // With neither, gblnNoGuestId is set, any rows found are ignored, and a new
                    // guest is always inserted.
                    if (crResGuest[m].gsFirstName.Trim() == "")
                    {
                        //If FirstName Is Blank, match on LastName with Mobile and/or Email
                        if (guestMobile != "" && guestEmail != "")
                        {
                            // First name blank: last name must match, and O1_NM must be empty or
                            // NULL.
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + _VirtualDomain
                                    + "' And ISNULL(O1_NM,'') ='' And P1_Nm='" + fnSqlText(crResGuest[m].gsLastName.Trim()) +
                                    "' AND (MOBILE='" + fnSqlText(crResGuest[m].gsTelRes.Trim()) + "' OR EMAIL='" +
                                    fnSqlText(crResGuest[m].gsEmail1.Trim()) + "')";
                        }
                        else if (guestMobile == "" && guestEmail == "")
                        {
                            gblnNoGuestId = true;
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + _VirtualDomain
                                    + "' And ISNULL(O1_NM,'') ='' And P1_Nm='" + fnSqlText(crResGuest[m].gsLastName.Trim()) + "'";
                        }
                        else if (guestMobile == "" && guestEmail != "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + _VirtualDomain
                                    + "' And ISNULL(O1_NM,'') ='' And P1_Nm='" + fnSqlText(crResGuest[m].gsLastName.Trim()) +
                                    "' AND EMAIL='" + fnSqlText(crResGuest[m].gsEmail1.Trim()) + "'";
                        }
                        else if (guestMobile != "" && guestEmail == "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + _VirtualDomain
                                    + "' And ISNULL(O1_NM,'') ='' And P1_Nm='" + fnSqlText(crResGuest[m].gsLastName.Trim()) +
                                    "' AND MOBILE='" + fnSqlText(crResGuest[m].gsTelRes.Trim()) + "'";
                        }
                    }
                        //If FirstName And Lastname Are Both Given
                    else if (crResGuest[m].gsFirstName.Trim() != "" && crResGuest[m].gsLastName.Trim() != "")
                    {
                        // Both names given: O1_Nm and P1_Nm must both match, with the same contact
                        // rules.
                        if (guestMobile != "" && guestEmail != "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + _VirtualDomain +
                                    "' And O1_Nm ='" + fnSqlText(crResGuest[m].gsFirstName.Trim()) + "' And P1_Nm='" +
                                    fnSqlText(crResGuest[m].gsLastName.Trim()) + "' AND (MOBILE='" +
                                    fnSqlText(crResGuest[m].gsTelRes.Trim()) + "' OR EMAIL='" + fnSqlText(crResGuest[m].gsEmail1.Trim()) +
                                    "')";
                        }
                        else if (guestMobile == "" && guestEmail == "")
                        {
                            gblnNoGuestId = true;
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + _VirtualDomain +
                                    "' And O1_Nm ='" + fnSqlText(crResGuest[m].gsFirstName.Trim()) + "' And P1_Nm='" +
                                    fnSqlText(crResGuest[m].gsLastName.Trim()) + "'";
                        }
                        else if (guestMobile == "" && guestEmail != "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + _VirtualDomain +
                                    "' And O1_Nm ='" + fnSqlText(crResGuest[m].gsFirstName.Trim()) + "' And P1_Nm='" +
                                    fnSqlText(crResGuest[m].gsLastName.Trim()) + "' AND EMAIL='" + fnSqlText(crResGuest[m].gsEmail1.Trim()) +
                                    "'";
                        }
                        else if (guestMobile != "" && guestEmail == "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + _VirtualDomain +
                                    "' And O1_Nm ='" + fnSqlText(crResGuest[m].gsFirstName.Trim()) + "' And P1_Nm='" +
                                    fnSqlText(crResGuest[m].gsLastName.Trim()) + "' AND MOBILE='" + fnSqlText(crResGuest[m].gsTelRes.Trim()) +
                                    "'";
                        }
                    }
                        //If Lastname Is Blank And FirstName Is Not Blank
                    else if (crResGuest[m].gsLastName.Trim() == "" && crResGuest[m].gsFirstName.Trim() != "")
                    {
                        // This branch tests gsTelRes and gsEmail1 directly instead of guestMobile
                        // and guestEmail, but it builds the same four cases. Here P1_Nm must equal
                        // ''.
                        if (crResGuest[m].gsTelRes.Trim() != "" && crResGuest[m].gsEmail1.Trim() != "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + _VirtualDomain +
                                    "' And O1_Nm ='" + fnSqlText(crResGuest[m].gsFirstName.Trim()) + "' And P1_Nm='' AND (MOBILE='"
                                    + fnSqlText(crResGuest[m].gsTelRes.Trim()) + "' OR EMAIL='" + fnSqlText(crResGuest[m].gsEmail1.Trim()) +
                                    "')";
                        }
                        else if (crResGuest[m].gsTelRes.Trim() == "" && crResGuest[m].gsEmail1.Trim() == "")
                        {
                            gblnNoGuestId = true;
                            crSql = " Select GUEST_ID From FO_GUEST Where  Company_ID  = '" + _VirtualDomain +
                                    "' And O1_Nm='" + fnSqlText(crResGuest[m].gsFirstName.Trim()) + "'  And P1_Nm=''";
                        }
                        else if (crResGuest[m].gsTelRes.Trim() == "" && crResGuest[m].gsEmail1.Trim() != "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST Where  Company_ID  = '" + _VirtualDomain +
                                    "' And O1_Nm='" + fnSqlText(crResGuest[m].gsFirstName.Trim()) + "' And P1_Nm='' AND EMAIL='" +
                                    fnSqlText(crResGuest[m].gsEmail1.Trim()) + "'";
                        }
                        else if (crResGuest[m].gsTelRes.Trim() != "" && crResGuest[m].gsEmail1.Trim() == "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST  Where  Company_ID  = '" + _VirtualDomain +
                                    "' And O1_Nm='" + fnSqlText(crResGuest[m].gsFirstName.Trim()) + "'  And P1_Nm='' AND MOBILE='" +
                                    fnSqlText(crResGuest[m].gsTelRes.Trim()) + "'";
                        }
                    }

                    // Runs whichever match query was built. The three name cases cover every blank
                    // or non-blank combination, so crSql is set by this point.
                    cmdTran.CommandText = crSql;
                    SqlDataReader dr1 = cmdTran.ExecuteReader();
                    // _dtable is reused across guests; Clear drops the previous guest's rows
                    // before Load, so an old match cannot be picked up.
                    _dtable.Clear();
                    _dtable.Load(dr1);
                    string vTitle = "";
                    clsCommonData clsComm = new clsCommonData();

                    // An empty title is looked up as "" and, if nothing comes back, as "Mr"; a
                    // given title is looked up as is. If the result is still "", the lookup with
                    // "" becomes the final wsGtit.
                    if (wsGtit == "")
                    {
                        vTitle = clsComm.fnGetGuestTitleId(cmdTran, _VirtualDomain, wsGtit);
                        if (vTitle == "") vTitle = clsComm.fnGetGuestTitleId(cmdTran, _VirtualDomain, "Mr");
                    }
                    else
                        vTitle = clsComm.fnGetGuestTitleId(cmdTran, _VirtualDomain, wsGtit);

                    if (vTitle != "")
                        wsGtit = vTitle.ToString();
                    else
                        wsGtit = clsComm.fnGetGuestTitleId(cmdTran, _VirtualDomain, "");

                    // Loyalty and green tax become quoted literals or the bare keyword NULL, ready
                    // to splice into D1_ID and GRTX_IND.
                    if (wsLoyalty != "")
                        _wsLoyalty = "'" + fnSqlText(wsLoyalty) + "'";
                    else
                        _wsLoyalty = "NULL";

                    if (wsGreenTax != "")
                        _wsGreentax = "'" + fnSqlText(wsGreenTax) + "'";
                    else
                        _wsGreentax = "NULL";

                    _Exists = false;
                    // When several guests match, only the first row returned is used. Matches are
                    // ignored when gblnNoGuestId is set.
                    if (_dtable.Rows.Count > 0 && gblnNoGuestId == false)
                    {
                        _GuestId = _dtable.Rows[0]["GUEST_ID"].ToString();
                        // Convert.ToInt64 needs a numeric GUEST_ID; wsPGid then keys the update
                        // below.
                        wsPGid = Convert.ToInt64(_GuestId);
                        _Exists = true;
                    }

                    string xVc = "";
                    string xCc = "";

                    // xCc is the quoted country id or NULL. xVc copies it and fills CNTRY_RES_ID.
                    if (wsGcntr != "")
                        xCc = "'" + wsGcntr + "'";
                    else
                        xCc = _DMN == null ? "" : _DMN;

                    xVc = xCc;
                    if (_Exists == false)
                    {
                        // FOTrnSno supplies a candidate id for transaction type "G", and wsPGid
                        // holds it as a number.
                        _GuestId = FOTrnSno("G", cmdTran, _VirtualDomain).ToString();
                        wsPGid = Convert.ToInt64(_GuestId);

                        // Returning here ends the loop, so any remaining guests are not processed.
                        if (_GuestId == "")
                        {
                            return "Can't create Guest Id";
                        }

                        // Checks whether the candidate id is already present. The flag is reused
                        // with the opposite sense: no row means the id is free and _Exists becomes
                        // true. The choice between insert and update was already made at the
                        // enclosing if, so this does not change it.
                        _Sql = " Select Guest_Id from FO_Guest Where Company_Id = '" + _VirtualDomain +
                                "' And  Guest_Id = '" + _GuestId.Trim() + "' ";
                        cmdTran.CommandText = _Sql;
                        // The adapter runs the check through cmdTran, so it stays on the same
                        // connection and on any transaction attached to the command.
                        adap = new SqlDataAdapter(cmdTran);
                        DataSet ds = new DataSet();
                        adap.Fill(ds);

                        if (ds.Tables[0].Rows.Count == 0)
                            _Exists = true;
                        else
                            _Exists = false;

                        if (_Exists == false)
                        {
                            // A taken id is replaced by MAX(GUEST_ID)+1 for this key. Candidate
                            // 105 already present, with a highest id of 120, gives 121.
                            _Sql = "SELECT MAX(GUEST_ID)+1 AS MAXGSTID FROM FO_GUEST WHERE COMPANY_ID ='" +
                                    _VirtualDomain + "'";
                            cmdTran.CommandText = _Sql;
                            _GuestId = Convert.ToString(cmdTran.ExecuteScalar());
                            wsPGid = Convert.ToInt64(_GuestId);

                            // Both branches set FO_Trn_Type's G counter to the id about to be
                            // inserted; they differ only in which id that is.
                            _Query =
                                " Update FO_Trn_Type Set  TRN_Sno = " + _GuestId.Trim() +
                                " Where  Company_ID = '" + _VirtualDomain +
                                "' And Upper(Trn_Ty_ID) = 'G' ";
                            cmdTran.CommandText = _Query;
                            cmdTran.ExecuteNonQuery();
                        }
                        else
                        {
                            _Query =
                                " Update FO_Trn_Type Set  TRN_Sno = " + _GuestId.Trim() +
                                " Where  Company_ID = '" + _VirtualDomain +
                                "' And Upper(Trn_Ty_ID) = 'G' ";
                            cmdTran.CommandText = _Query;
                            cmdTran.ExecuteNonQuery();
                        }

                        // sLanguage comes from the first row of Mst_Inst_Cont and fills Lang_Id.
                        _Query = " Select DEFAULT_LANG_ID From Mst_Inst_Cont";
                        cmdTran.CommandText = _Query;
                        sLanguage = Convert.ToString(cmdTran.ExecuteScalar());

                        // The display name is uppercased. Last "alpha" and first "beta" give
                        // "ALPHA, BETA" for the last-first or default form and "BETA ALPHA" for
                        // first-last. Any other DefaultNameInd leaves vGstNm unchanged; the insert
                        // keeps 40 characters of it.
                        if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                            vGstNm = crResGuest[m].gsLastName.ToUpper().Trim() + ", " +
                                     (crResGuest[m].gsFirstName.ToUpper().Trim());
                        else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                            vGstNm = crResGuest[m].gsFirstName.ToUpper().Trim() + " " +
                                     (crResGuest[m].gsLastName.ToUpper().Trim());

                        wsGfnm = crResGuest[m].gsFirstName.Trim();
                        wsGlnm = crResGuest[m].gsLastName.Trim();

                        // Address, phone and email fields change only when the channel sent a
                        // value, so a null keeps whatever the previous guest or the caller left.
                        if (crResGuest[m].gsAdd1Home != null)
                            wsGa1 = crResGuest[m].gsAdd1Home.Trim();
                        if (crResGuest[m].gsAdd2Home != null)
                            wsGa2 = crResGuest[m].gsAdd2Home.Trim();
                        if (crResGuest[m].gsAdd3Home != null)
                            wsGa3 = crResGuest[m].gsAdd3Home.Trim();
                        if (crResGuest[m].gsCityHome != null)
                            wsGcity = crResGuest[m].gsCityHome.Trim();
                        if (crResGuest[m].gsZipHome != null)
                            wsGzip = crResGuest[m].gsZipHome.Trim();

                        if (crResGuest[m].gsTelRes != null)
                            wsGrtel = crResGuest[m].gsTelRes.Trim();
                        if (crResGuest[m].gsEmail1 != null)
                            wsGeml = crResGuest[m].gsEmail1.Trim();
                        // Gender is "M" when the channel sent none.
                        if (crResGuest[m].gsGender != null)
                            wsGgend = crResGuest[m].gsGender.Trim();
                        else
                            wsGgend = "M";

                        // DateTime.MinValue marks a missing birth date. A real date is written as
                        // quoted yyyyMMdd; otherwise the value is NULL.
                        if (crResGuest[m].gsDob != DateTime.MinValue)
                            wsDob = "'" + csDate.wFormatDate(crResGuest[m].gsDob, csDate.wDateFormat.yyyyMMdd) + "'";
                        else
                            wsDob = _DMN == null ? "" : _DMN;

                        // Values follow the column list position by position, so adding a column
                        // needs a value at the same place. COUNTRY_ID, CNTRY_RES_ID and R_CNT_ID
                        // all take the country expression. RES_TEL takes wsGmob, which this method
                        // never assigns, while Mobile takes guestMobile. M1_IND is always 1, and
                        // the value list stays open for the card and trailing columns.
                        _Sql =
                            " Insert into Fo_Guest(Company_Id,Guest_Id,Guest_Title_Id,Guest_Nm,O1_Nm,P1_Nm,ADD1,ADD2,ADD3, Place,PIN_CD,COUNTRY_ID,RES_TEL,EMAIL,Lang_Id,Mark_Segment_Id,Guest_Ty_Id,Gend_Id,CNTRY_RES_ID,Update_By, Update_Dt,Cr_G_ID,M1_IND,DOB,DOC_TY_ID,PASS_NO,O_A4,Mobile,Off_Tel,G_S,B1_ID,C1_ID,GUEST_STATUS,GUEST_PARTY_ID, C_TY,C_NO,C_E,N_CC,TT_ID,C_BY, C_DT,D1_ID,GRTX_IND,O_A1,O_A2,O_A3,O_A5,O_A6,O_A7,R_CNT_ID) " +
                            "values('" + _VirtualDomain + "'," + _GuestId.Trim() + ",'" + wsGtit + "', LEFT('" + fnSqlText(vGstNm) +
                            "',40),Left('" + fnSqlText(wsGfnm) + "',30),Left('" + fnSqlText(wsGlnm) + "',40),Left('" + fnSqlText(wsGa1) + "',40),Left('" +
                            fnSqlText(wsGa2) + "',40),Left('" + fnSqlText(wsGa3) +
                            "',40),Left('" + fnSqlText(wsGcity) + "',25),Left('" + fnSqlText(wsGzip) + "',10)," + xCc + ",Left('" + fnSqlText(wsGmob) +
                            "',40),Left('" + fnSqlText(wsGeml) + "',40),'" + sLanguage + "','" + wsMksgt + "','" + wsGTy + "','" +
                            fnSqlText(wsGgend) + "'," +
                            xVc + ",Left('" + CRSUserID + "',6)," + ssql10 + "," + wsCGid + ",1," + wsDob +
                            ",'" + wsDocTy + "','" + fnSqlText(wsDocNo) + "','" + fnSqlText(wsProf) + "','" + fnSqlText(guestMobile) + "','" +
                            fnSqlText(wsGotel) + "','" + fnSqlText(wsG_Sal) + "','" + wsBinst + "','" + wsBsrc + "','" + wsGuestSta +
                            "','" + crCompanyCode + "'";

                        // C_TY, C_NO, C_E, N_CC and TT_ID each get exactly one value, which keeps
                        // the count in step with the column list. A value is real only when e4_ind
                        // is "1" and it is non-blank; otherwise it is NULL. C_NO receives the
                        // masked number and TT_ID the encrypted one.
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCctype.Trim() != "")
                                _Sql += ",'" + fnSqlText(wsCctype.Trim()) + "'";
                            else
                                _Sql += ",NULL";
                        }
                        else
                            _Sql += ",NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcnum.Trim() != "")
                                _Sql += ",'" + fnSqlText(wsCcnum.Trim()) + "'";
                            else
                                _Sql += ",NULL";
                        }
                        else
                            _Sql += ",NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcexp.Trim() != "")
                                _Sql += ",'" + fnSqlText(wsCcexp.Trim()) + "'";
                            else
                                _Sql += ",NULL";
                        }
                        else
                            _Sql += ",NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (cardHolderName.Trim() != "")
                                _Sql += ",'" + fnSqlText(cardHolderName.Trim()) + "'";
                            else
                                _Sql += ",NULL";
                        }
                        else
                            _Sql += ",NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (sEncrypted.Trim() != "")
                                _Sql += ",'" + fnSqlText(sEncrypted.Trim()) + "'";
                            else
                                _Sql += ",NULL";
                        }
                        else
                            _Sql += ",NULL";

                        // Closes the value list with the creating user and time, loyalty, green
                        // tax, the wsGW* fields for O_A1 to O_A3 and O_A5 to O_A7, and R_CNT_ID.
                        _Sql +=
                            ",'" + CRSUserID + "'," + ssql10 + "," + _wsLoyalty + "," + _wsGreentax + "," +
                            "'" + fnSqlText(wsGWa1) + "','" + fnSqlText(wsGWa2) + "','" + fnSqlText(wsGWa3) + "','" + fnSqlText(wsGWcity) + "','" + fnSqlText(wsGWzip) +
                            "','" + fnSqlText(wsGWcntr) + "'," + xCc + ")";
                        cmdTran.CommandText = _Sql;
                        cmdTran.ExecuteNonQuery();
                    }
                    else
                    {
                        // Matched guest: the stored row is overwritten with the channel's data,
                        // built in the same way as for an insert.
                        if (_Exists == true)
                        {
                            if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                                vGstNm = crResGuest[m].gsLastName.ToUpper().Trim() + ", " +
                                         (crResGuest[m].gsFirstName.ToUpper().Trim());
                            else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                                vGstNm = crResGuest[m].gsFirstName.ToUpper().Trim() + " " +
                                         (crResGuest[m].gsLastName.ToUpper().Trim());

                            wsGfnm = crResGuest[m].gsFirstName.Trim();
                            wsGlnm = crResGuest[m].gsLastName.Trim();

                            if (crResGuest[m].gsAdd1Home != null)
                                wsGa1 = crResGuest[m].gsAdd1Home.Trim();
                            if (crResGuest[m].gsAdd2Home != null)
                                wsGa2 = crResGuest[m].gsAdd2Home.Trim();
                            if (crResGuest[m].gsAdd3Home != null)
                                wsGa3 = crResGuest[m].gsAdd3Home.Trim();
                            if (crResGuest[m].gsCityHome != null)
                                wsGcity = crResGuest[m].gsCityHome.Trim();
                            if (crResGuest[m].gsZipHome != null)
                                wsGzip = crResGuest[m].gsZipHome.Trim();
                            if (crResGuest[m].gsTelRes != null)
                                wsGrtel = crResGuest[m].gsTelRes.Trim();
                            if (crResGuest[m].gsEmail1 != null)
                                wsGeml = crResGuest[m].gsEmail1.Trim();
                            if (crResGuest[m].gsGender != null)
                                wsGgend = crResGuest[m].gsGender.Trim();
                            else
                                wsGgend = "M";

                            if (crResGuest[m].gsDob != DateTime.MinValue)
                                wsDob = "'" + csDate.wFormatDate(crResGuest[m].gsDob, csDate.wDateFormat.yyyyMMdd) +
                                        "'";
                            else
                                wsDob = _DMN == null ? "" : _DMN;

                            // M1_IND and the three name columns are always rewritten. O_A4,
                            // DOC_TY_ID, PASS_NO, the title, addresses, PLACE, PIN_CD, RES_TEL,
                            // EMAIL, MOBILE, OFF_TEL and G_S are set only when non-empty, so
                            // blanks keep the stored values.
                            _Sql =
                                " update  Fo_Guest set M1_IND=1  ,Guest_Nm=LEFT('" + fnSqlText(vGstNm) + "',40), O1_NM=LEFT('" +
                                fnSqlText(wsGfnm) + "',30),P1_NM=LEFT('" + fnSqlText(wsGlnm.Trim()) + "',40)";
                            if (wsProf != "")
                                _Sql += ",O_A4='" + fnSqlText(wsProf) + "'";
                            // wsDob equal to "NULL" means no birth date was sent; the existing DOB
                            // is kept rather than cleared.
                            if (wsDob != "" && wsDob != _DMN)
                                _Sql += ",DOB=" + wsDob;
                            if (wsDocTy != "")
                                _Sql += ",DOC_TY_ID='" + wsDocTy + "'";
                            if (wsDocNo != "")
                                _Sql += ",PASS_NO='" + fnSqlText(wsDocNo) + "'";
                            if (wsGtit != "")
                                _Sql += ",Guest_Title_Id='" + wsGtit + "'";
                            // Unlike the optional columns, CNTRY_RES_ID, COUNTRY_ID and R_CNT_ID
                            // are always written, and set to NULL when no country was resolved.
                            if (wsGNat != "")
                                _Sql += ",CNTRY_RES_ID=" + xVc;
                            else
                                _Sql += ",CNTRY_RES_ID=NULL";
                            if (wsGa1 != "")
                                _Sql += ",ADD1=Left('" + fnSqlText(wsGa1) + "',40)";
                            if (wsGa2 != "")
                                _Sql += ",ADD2=Left('" + fnSqlText(wsGa2) + "',40)";
                            if (wsGa3 != "")
                                _Sql += ",ADD3=Left('" + fnSqlText(wsGa3) + "',40)";
                            if (wsGcity != "")
                                _Sql += ",PLACE=LEFT('" + fnSqlText(wsGcity) + "',25)";
                            if (wsGzip != "")
                                _Sql += ",PIN_CD='" + fnSqlText(wsGzip) + "'";
                            if (wsGmob != "")
                                _Sql += ",RES_TEL='" + fnSqlText(wsGmob) + "'";
                            if (wsGeml != "")
                                _Sql += ",EMAIL='" + fnSqlText(wsGeml) + "'";
                            if (wsGcntr != "")
                                _Sql += ",COUNTRY_ID=" + xCc + ",R_CNT_ID=" + xCc;
                            else
                                _Sql += ",COUNTRY_ID=NULL,R_CNT_ID=NULL";

                            if (wsGrtel != "")
                                _Sql += ",MOBILE='" + fnSqlText(wsGrtel) + "'";
                            if (wsGotel != "")
                                _Sql += ",OFF_TEL='" + fnSqlText(wsGotel) + "'";

                            if (wsG_Sal != "")
                                _Sql += ",G_S='" + fnSqlText(wsG_Sal) + "'";

                            // Segment, type, B1_ID, C1_ID, status and party id are always
                            // overwritten, even with empty strings.
                            _Sql += ",Mark_Segment_Id='" + wsMksgt + "',Guest_Ty_Id='" + wsGTy + "',B1_ID='" +
                                     wsBinst + "',C1_ID='" + wsBsrc + "',GUEST_STATUS='" + wsGuestSta +
                                     "',Guest_Party_Id='" + crCompanyCode + "'";
                            // The card columns follow the insert's rule. Here, though, a blank
                            // value or an e4_ind other than "1" actively sets the stored column to
                            // NULL.
                            if (e4_ind.Trim() == "1")
                            {
                                if (wsCctype.Trim() != "")
                                    _Sql += ",C_TY='" + fnSqlText(wsCctype.Trim()) + "'";
                                else
                                    _Sql += ",C_TY = NULL";
                            }
                            else
                                _Sql += ",C_TY = NULL";

                            if (e4_ind.Trim() == "1")
                            {
                                if (wsCcnum.Trim() != "")
                                    _Sql += ",C_NO='" + fnSqlText(wsCcnum.Trim()) + "'";
                                else
                                    _Sql += ",C_NO = NULL";
                            }
                            else
                                _Sql += ",C_NO = NULL";

                            if (e4_ind.Trim() == "1")
                            {
                                if (wsCcexp.Trim() != "")
                                    _Sql += ",C_E='" + fnSqlText(wsCcexp.Trim()) + "'";
                                else
                                    _Sql += ",C_E = NULL";
                            }
                            else
                                _Sql += ",C_E = NULL";

                            if (e4_ind.Trim() == "1")
                            {
                                if (cardHolderName.Trim() != "")
                                    _Sql += ",N_CC='" + fnSqlText(cardHolderName.Trim()) + "'";
                                else
                                    _Sql += ",N_CC = NULL";
                            }
                            else
                                _Sql += ",N_CC = NULL";

                            if (e4_ind.Trim() == "1")
                            {
                                if (sEncrypted.Trim() != "")
                                    _Sql += ",TT_ID='" + fnSqlText(sEncrypted.Trim()) + "'";
                                else
                                    _Sql += ",TT_ID = NULL";
                            }
                            else
                                _Sql += ",TT_ID = NULL";

                            // The row is found by company key and the numeric wsPGid, which holds
                            // the matched GUEST_ID.
                            _Sql += " , UPDATE_BY = '" + CRSUserID + "', UPDATE_DT =  " + ssql10 + ",D1_ID=" +
                                     _wsLoyalty + ",GRTX_IND=" + _wsGreentax + ",O_A1 = '" + fnSqlText(wsGWa1) + "',O_A2 = '" +
                                     fnSqlText(wsGWa2) + "',O_A3 = '" + fnSqlText(wsGWa3) + "',O_A5 = '" + fnSqlText(wsGWcity) + "',O_A6 = '" + fnSqlText(wsGWzip) +
                                     "',O_A7 = '" + fnSqlText(wsGWcntr) + "'" + " where Company_ID = '" + _VirtualDomain +
                                     "' And  Guest_Id = " + wsPGid;
                            cmdTran.CommandText = _Sql;
                            cmdTran.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                //Error Log
                try
                {
                    // Logging errors are swallowed, so the original exception message still
                    // reaches the caller.
                    ClsDataBaseLog errLog = new ClsDataBaseLog();
                    errLog.fnCreateLogtoDB(Ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null,
                        null, null, null);
                }
                catch (Exception Exc)
                {
                }
                return Ex.Message;
            }
            // An empty string signals that every guest was processed.
            return "";
        }

        #endregion
    }
}
