/*
 * Creates or updates one FO_GUEST row for each entry of crResGuest, using the caller's transaction
 * command. It returns an empty string on success or a message when no guest id can be produced. It
 * first picks the company id that scopes every query from two MST_INST_CONT indicators, then gets
 * the GMT timestamp text used in the update columns. For each guest it masks and encrypts the card
 * data, resolves the country and builds a duplicate-search query from the name, phone and email.
 * It then either updates the matched row or takes a number from FO_Trn_Type and inserts a new row.
 * Class fields such as wsGtit, wsPGid and the ws address and card fields carry values between
 * these steps and across loop passes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace ChannelManagerLib
{
    public partial class clsBookingSNX
    {
        /// <summary>
        /// Every statement runs through cmdTran, so all reads, counter updates, inserts and updates
        /// share the caller's connection and transaction, which must be set before the call. Any
        /// exception inside is rethrown as a plain Exception carrying the original text.
        /// </summary>
        private string CreateGuest(SqlCommand cmdTran, CommonFunction.GreenwichMeanTime objGlobTime)
        {
            // The bare SQL keyword NULL is appended unquoted where a column gets no value. It is
            // also compared against wsDob later to tell whether a birth date was given.
            string NullString = "NULL";
            string wsCcname = "";
            // crCCNoEnc holds the encrypted full card number of the current guest. It is reset to
            // empty before each guest's card is encrypted, so one guest's value does not reach the
            // next.
            string crCCNoEnc = "", strCompanyID = "", strNo = "", wsLoyalty_Id = "", wsGreenTax_Id = "", crResrGcntr = "", crResrGNat = "";
            string StrMergeGMT = "", WSStrMergeSysDate = "", wsStr = "";
            bool RecordMatched = false, isRecord = false;
            int sBookingType = 0, sRate_Calcm_Method = 0;
            // CRSUserID is taken from crUser once and written into the update-by and created-by
            // columns of every row. Update_By is cut to 6 characters on insert.
            CRSUserID = crUser;
            try
            {
                #region Validate CompanyID

                //Check for One Property or Multiple Properties
                crSql = "SELECT ISNULL(C1_IND,0) AS C1_IND,"
                          + " ISNULL(J1_IND,0) AS J1_IND"
                          + " FROM MST_INST_CONT";

                // The query has no WHERE clause, so only the first row of MST_INST_CONT is used,
                // and an empty table throws at Rows[0].
                DataTable dtMst_Inst_Cont = new DataTable();
                cmdTran.CommandText = crSql;
                // The reader is read fully into a DataTable before cmdTran gets new CommandText,
                // because the same command object is reused for every statement in this method.
                SqlDataReader dr = cmdTran.ExecuteReader();
                dtMst_Inst_Cont.Load(dr);
                // Both indicators are trimmed strings parsed as short integers. A non-numeric
                // value throws and ends the whole call.
                sBookingType = Convert.ToInt16(dtMst_Inst_Cont.Rows[0]["C1_IND"].ToString().Trim());
                sRate_Calcm_Method = Convert.ToInt16(dtMst_Inst_Cont.Rows[0]["J1_IND"].ToString().Trim());

                // The fixed company id "WS" is used only when both indicators are 1. Any other
                // pair, such as 1 and 0, keeps crCompanyID. The chosen strCompanyID scopes every
                // later lookup, counter update, insert and update.
                if ((sBookingType == 1) && (sRate_Calcm_Method == 1))
                {

                    strCompanyID = "WS";

                }
                else
                {
                    strCompanyID = crCompanyID;
                }
                //Check for One Property or Multiple Properties

                #endregion Validate CompanyID

                #region CreateUpdate Guest

                StrMergeGMT = string.Empty;
                // The system date text for strCompanyID is passed to fnGetGMT. Its return value
                // wsStr is later placed without quotes into Update_Dt, C_DT and UPDATE_DT, so it
                // must already be valid SQL text.
                WSStrMergeSysDate = objGlobTime.fnGetGMTTime(strCompanyID, crConString, "1");
                wsStr = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.wSystemUnitGmtTime, WSStrMergeSysDate, ref StrMergeGMT);

                // Each guest is handled in turn. Class fields set in one pass, such as the title,
                // document, work address or market segment, stay as they are unless this loop
                // assigns them again.
                for (int i = 0; i < crResGuest.Length; i++)
                {
                    // RecordMatched is cleared for each guest. It is set only when neither phone
                    // nor email is present, and then a new row is inserted even if the name search
                    // finds one.
                    RecordMatched = false;

                    // Tele and Email are trimmed copies used only to choose which duplicate-search
                    // query to build. A null value counts as empty.
                    string Tele = "";
                    string Email = "";

                    if (crResGuest[i].gsTelRes != null)
                        Tele = crResGuest[i].gsTelRes.Trim();

                    if (crResGuest[i].gsEmail1 != null)
                        Email = crResGuest[i].gsEmail1.Trim();

                    // Card and home-address fields are cleared for each guest, so empty input
                    // writes empty text or NULL instead of the previous guest's values.
                    wsCctype = wsCcnum = wsCcexp = wsCcname = "";
                    wsGa1 = wsGa2 = wsGa3 = wsGcity = wsGzip = "";

                    try
                    {
                        if (crResGuest[i].gsCardType != null)
                        {
                            wsCctype = crResGuest[i].gsCardType;
                            // The card type is cut to 6 characters here and the number to 20
                            // below. The mask and the encryption both work on the shortened
                            // number.
                            if (wsCctype.Length > 6)
                                wsCctype = wsCctype.Substring(0, 6);
                        }
                        if (crResGuest[i].gsCardNo != null)
                        {
                            wsCcnum = crResGuest[i].gsCardNo;

                            if (wsCcnum.Length > 20)
                                wsCcnum = wsCcnum.Substring(0, 20);
                        }
                        if (crResGuest[i].gsCardExp != null)
                        {
                            // An empty expiry string is skipped, so wsCcexp stays empty and the
                            // expiry column is written as NULL.
                            if (crResGuest[i].gsCardExp != "")
                                wsCcexp = crResGuest[i].gsCardExp;
                        }
                        if (crResGuest[i].gsCardHolderName != null)
                        {
                            wsCcname = crResGuest[i].gsCardHolderName;
                        }


                        // The encryptor is created even when the guest has no card number. It is
                        // only called when the number is non-empty.
                        EncryptDecypt.ClsEncryptDecrypt objPro = new EncryptDecypt.ClsEncryptDecrypt();

                        string vCCNoEnc = wsCcnum;
                        string vCCNoEncNo = "";
                        int vCCno_CNT = 0;
                        crCCNoEnc = "";
                        // A number of 4 characters or fewer is encrypted but kept unmasked. For
                        // the 16-character 1234567890123456, vCCno_CNT is 12 and the last four are
                        // 3456, so the masked value is twelve asterisks followed by 3456.
                        if (vCCNoEnc.Length > 0)
                        {
                            if (vCCNoEnc.Length > 4)
                            {
                                vCCno_CNT = vCCNoEnc.Length - 4;

                                vCCNoEnc = vCCNoEnc.Substring(vCCno_CNT, 4);

                                for (int j = 0; j < vCCno_CNT; j++)
                                {
                                    vCCNoEncNo = vCCNoEncNo + "*";

                                }
                                vCCNoEnc = vCCNoEncNo + vCCNoEnc;

                            }

                            //Cc No Encrypt
                            crCCNoEnc = objPro.fnEncrypt(wsCcnum, "ENGLISH");
                            // Only the text before the first NUL character of the encrypted result
                            // is kept in crCCNoEnc, which later goes to TT_ID. wsCcnum is then
                            // replaced by the masked form that goes to C_NO.
                            string[] vCCNo = crCCNoEnc.Split('\0');
                            crCCNoEnc = vCCNo[0];
                            //Cc No Encrypt

                            wsCcnum = vCCNoEnc;
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure while reading, masking or encrypting the card clears the
                        // masked number, so C_NO gets NULL for this guest.
                        wsCcnum = "";
                    }


                    //Check Country
                    if (crResGuest[i].gsCountry != null)
                    {
                        // A null, blank or "0" country falls back to fnGetCountryID. Otherwise the
                        // length picks the column: 2 characters searches ISO_CD2, 3 searches
                        // ISO_CD3, and anything else is compared with COUNTRY_NM. For example,
                        // "GB", "GBR" or a full name.
                        if (crResGuest[i].gsCountry.Trim() != "" && crResGuest[i].gsCountry.Trim() != "0")
                        {
                            int crLength = crResGuest[i].gsCountry.Length;

                            if (crLength == 2)
                                crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD2='" + fnEscapeSqlText(crResGuest[i].gsCountry.Trim()) + "'";
                            else if (crLength == 3)
                                crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD3='" + fnEscapeSqlText(crResGuest[i].gsCountry.Trim()) + "'";
                            else
                                crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE COUNTRY_NM='" + fnEscapeSqlText(crResGuest[i].gsCountry.Trim()) + "'";

                            // If the lookup throws, the error is ignored and wsGcntr keeps the
                            // value it held before this guest.
                            try
                            {
                                cmdTran.CommandText = crSql;
                                wsGcntr = cmdTran.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        else
                        {
                            //Default Value from System Control                          
                            wsGcntr = fnGetCountryID(cmdTran);
                        }
                    }
                    else
                    {
                        //Default Value from System Control
                        wsGcntr = fnGetCountryID(cmdTran);
                    }

                    //Check Default Value, If Not Null
                    if (crResGuest[i].gsNation != null)
                    {
                        if (crResGuest[i].gsNation.Trim() != "")
                        {
                            //Load Nation
                            wsGNat = crResGuest[i].gsNation;

                        }
                        else
                        {
                            //Load Default County
                            wsGNat = wsGcntr;
                        }
                    }
                    else
                    {
                        //Load Default County
                        wsGNat = wsGcntr;
                    }
                    wsGNat = wsGcntr;

                    // The search depends on which name parts are present. An empty first name
                    // matches rows with an empty O1_NM and the given P1_Nm; two names match both
                    // O1_Nm and P1_Nm; only a first name matches O1_Nm with an empty P1_Nm. A null
                    // first or last name throws and stops the whole batch.
                    if (crResGuest[i].gsFirstName.Trim() == "")
                    {
                        // With both phone and email, a row matches when MOBILE or EMAIL is equal.
                        // A guest with the same name and email but a new phone is therefore still
                        // found.
                        if (Tele != "" && Email != "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST " +
                                    " Where  Company_ID  = '" + fnEscapeSqlText(strCompanyID) +
                                    "' And ISNULL(O1_NM,'') ='' And P1_Nm='" + fnEscapeSqlText(crResGuest[i].gsLastName.Trim()) + "'" +
                                    " AND (MOBILE='" + fnEscapeSqlText(crResGuest[i].gsTelRes.Trim()) + "'" +
                                    " OR EMAIL='" + fnEscapeSqlText(crResGuest[i].gsEmail1.Trim()) + "')";
                        }
                        else if (Tele == "" && Email == "")
                        {
                            // With no contact details the search still runs. RecordMatched makes
                            // its result ignored, so name-only input always inserts a new guest.
                            RecordMatched = true;
                            crSql = " Select GUEST_ID From FO_GUEST " +
                                    " Where Company_ID  = '" + fnEscapeSqlText(strCompanyID) +
                                    "' And ISNULL(O1_NM,'') ='' And P1_Nm='" + fnEscapeSqlText(crResGuest[i].gsLastName.Trim()) + "'";
                        }
                        else if (Tele == "" && Email != "")
                        {
                            // When only one contact value is given, that single column must match
                            // exactly.
                            crSql = " Select GUEST_ID From FO_GUEST " +
                                                        " Where Company_ID  = '" + fnEscapeSqlText(strCompanyID) +
                                                        "' And ISNULL(O1_NM,'') ='' And P1_Nm='" + fnEscapeSqlText(crResGuest[i].gsLastName.Trim()) + "'" +
                                                        " AND EMAIL='" + fnEscapeSqlText(crResGuest[i].gsEmail1.Trim()) + "'";
                        }
                        else if (Tele != "" && Email == "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST " +
                                                                    " Where Company_ID  = '" + fnEscapeSqlText(strCompanyID) +
                                                                    "' And ISNULL(O1_NM,'') ='' And P1_Nm='" + fnEscapeSqlText(crResGuest[i].gsLastName.Trim()) + "'" +
                                                                    " AND MOBILE='" + fnEscapeSqlText(crResGuest[i].gsTelRes.Trim()) + "'";
                        }

                    }
                    else if (crResGuest[i].gsFirstName.Trim() != "" && crResGuest[i].gsLastName.Trim() != "")
                    {

                        if (Tele != "" && Email != "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST" +
                                    " Where Company_ID  = '" + fnEscapeSqlText(strCompanyID) +
                                    "' And O1_Nm ='" + fnEscapeSqlText(crResGuest[i].gsFirstName.Trim()) + "' And P1_Nm='" + fnEscapeSqlText(crResGuest[i].gsLastName.Trim()) + "'" +
                                    " AND (MOBILE='" + fnEscapeSqlText(crResGuest[i].gsTelRes.Trim()) + "'" +
                                    " OR EMAIL='" + fnEscapeSqlText(crResGuest[i].gsEmail1.Trim()) + "')";
                        }
                        else if (Tele == "" && Email == "")
                        {
                            RecordMatched = true;
                            crSql = " Select GUEST_ID From FO_GUEST" +
                                    " Where Company_ID  = '" + fnEscapeSqlText(strCompanyID) +
                                    "' And O1_Nm ='" + fnEscapeSqlText(crResGuest[i].gsFirstName.Trim()) + "' And P1_Nm='" + fnEscapeSqlText(crResGuest[i].gsLastName.Trim()) + "'";
                        }
                        else if (Tele == "" && Email != "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST" +
                                                        " Where Company_ID  = '" + fnEscapeSqlText(strCompanyID) +
                                                        "' And O1_Nm ='" + fnEscapeSqlText(crResGuest[i].gsFirstName.Trim()) + "' And P1_Nm='" + fnEscapeSqlText(crResGuest[i].gsLastName.Trim()) + "'" +
                                                        " AND EMAIL='" + fnEscapeSqlText(crResGuest[i].gsEmail1.Trim()) + "'";
                        }
                        else if (Tele != "" && Email == "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST" +
                                                                    " Where Company_ID  = '" + fnEscapeSqlText(strCompanyID) +
                                                                    "' And O1_Nm ='" + fnEscapeSqlText(crResGuest[i].gsFirstName.Trim()) + "' And P1_Nm='" + fnEscapeSqlText(crResGuest[i].gsLastName.Trim()) + "'" +
                                                                    " AND MOBILE='" + fnEscapeSqlText(crResGuest[i].gsTelRes.Trim()) + "'";
                        }
                    }
                    else if (crResGuest[i].gsLastName.Trim() == "" && crResGuest[i].gsFirstName.Trim() != "")
                    {
                        if (Tele != "" && Email != "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST" +
                                    " Where Company_ID  = '" + fnEscapeSqlText(strCompanyID) +
                                    "' And O1_Nm ='" + fnEscapeSqlText(crResGuest[i].gsFirstName.Trim()) + "'" +
                                    " And P1_Nm='' AND (MOBILE='" + fnEscapeSqlText(crResGuest[i].gsTelRes.Trim()) + "'" +
                                    " OR EMAIL='" + fnEscapeSqlText(crResGuest[i].gsEmail1.Trim()) + "')";
                        }
                        else if (Tele == "" && Email == "")
                        {
                            RecordMatched = true;
                            crSql = " Select GUEST_ID From FO_GUEST" +
                                    " Where  Company_ID  = '" + fnEscapeSqlText(strCompanyID) + "' And O1_Nm='" + fnEscapeSqlText(crResGuest[i].gsFirstName.Trim()) + "'" +
                                    "  And P1_Nm=''";
                        }
                        else if (Tele == "" && Email != "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST" +
                                                        " Where  Company_ID  = '" + fnEscapeSqlText(strCompanyID) + "' And O1_Nm='" + fnEscapeSqlText(crResGuest[i].gsFirstName.Trim()) + "'" +
                                                        " And P1_Nm='' AND EMAIL='" + fnEscapeSqlText(crResGuest[i].gsEmail1.Trim()) + "'";
                        }
                        else if (Tele != "" && Email == "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST" +
                                                                    " Where  Company_ID  = '" + fnEscapeSqlText(strCompanyID) + "' And O1_Nm='" + fnEscapeSqlText(crResGuest[i].gsFirstName.Trim()) + "'" +
                                                                    "  And P1_Nm='' AND MOBILE='" + fnEscapeSqlText(crResGuest[i].gsTelRes.Trim()) + "'";
                        }

                    }

                    // crSql is always one of the twelve queries built above, because the three
                    // name cases and four contact cases cover every combination.
                    cmdTran.CommandText = crSql;
                    SqlDataReader drGuest = cmdTran.ExecuteReader();
                    DataTable dtGuest = new DataTable();
                    dtGuest.Load(drGuest);
                    string g_self = "";

                    // A title is looked up only while wsGtit is empty: first the title whose name
                    // is a single space, then the one named "Mr." if that finds nothing. Nothing
                    // in this loop clears wsGtit, so the title found for one guest stays in use
                    // for the following guests.
                    if (wsGtit == "")
                    {
                        try
                        {
                            crSql = "SELECT GUEST_INFORM_ID FROM FO_GUEST_INFORM WHERE COMPANY_ID='" + fnEscapeSqlText(strCompanyID) + "' AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_NM  = ' '"; ;
                            cmdTran.CommandText = crSql;
                            // Convert.ToString turns the null returned for a missing row into an
                            // empty string, which triggers the second lookup.
                            g_self = Convert.ToString(cmdTran.ExecuteScalar()).Trim();
                        }
                        catch (Exception ex)
                        {
                        }
                        if (g_self == "")
                        {
                            crSql = "SELECT GUEST_INFORM_ID FROM FO_GUEST_INFORM WHERE COMPANY_ID='" + fnEscapeSqlText(strCompanyID) + "' AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_NM  = RTRIM('Mr.')"; ;
                            cmdTran.CommandText = crSql;
                            g_self = Convert.ToString(cmdTran.ExecuteScalar()).Trim();
                        }



                        // If neither title exists, wsGtit stays empty. The insert then writes an
                        // empty title id, and the update leaves Guest_Title_Id unchanged.
                        wsGtit = g_self.ToString();
                    }

                    // Loyalty and green tax become either quoted SQL literals or the bare NULL
                    // keyword, ready to be joined into D1_ID and GRTX_IND.
                    if (wsLoyalty != "")
                        wsLoyalty_Id = "'" + fnEscapeSqlText(wsLoyalty) + "'";
                    else
                        wsLoyalty_Id = "NULL";
                    if (wsGreenTax != "")
                        wsGreenTax_Id = "'" + fnEscapeSqlText(wsGreenTax) + "'";
                    else
                        wsGreenTax_Id = "NULL";

                    isRecord = false;
                    // When several rows match, only the first GUEST_ID is used. wsPGid then holds
                    // the id that the update targets.
                    if (dtGuest.Rows.Count > 0 && RecordMatched == false)
                    {
                        strNo = dtGuest.Rows[0]["GUEST_ID"].ToString();
                        wsPGid = Convert.ToInt64(strNo);
                        isRecord = true;
                    }

                    // crResrGcntr is the quoted country id or NULL. crResrGNat copies it, so
                    // CNTRY_RES_ID and R_CNT_ID always receive the same value as COUNTRY_ID.
                    if (wsGcntr != "")
                        crResrGcntr = "'" + fnEscapeSqlText(wsGcntr) + "'";
                    else
                        crResrGcntr = NullString;

                    crResrGNat = crResrGcntr;

                    if (isRecord == false)
                    {
                        // A new id comes from the "G" counter for this company through
                        // clsBookingDEDGE.FOTrnSno, inside the same transaction.
                        strNo = clsBookingDEDGE.FOTrnSno("G", cmdTran, strCompanyID).ToString();
                        wsPGid = Convert.ToInt64(strNo);
                        if (strNo == "")
                        {
                            return "Can't create Guest Id";
                        }

                        // Checks whether the counter's number is already taken. From here isRecord
                        // means "number is free", not "guest found".
                        crSql = " Select Guest_Id from FO_Guest Where Company_Id = '" + fnEscapeSqlText(strCompanyID) + "' And  Guest_Id = '" + strNo.Trim() + "' ";
                        cmdTran.CommandText = crSql;
                        DataSet dsBook = new DataSet();
                        SqlDataAdapter sda = new SqlDataAdapter(cmdTran);
                        sda.Fill(dsBook);

                        if (dsBook.Tables[0].Rows.Count == 0)
                            isRecord = true;
                        else
                            isRecord = false;

                        // If the number is taken, the next id is the company's MAX(GUEST_ID)+1.
                        // For example, if the counter gives 500, 500 exists and the maximum is
                        // 812, then 813 is used and stored back as TRN_Sno. If the number is free,
                        // it is stored as TRN_Sno unchanged.
                        if (isRecord == false)
                        {
                            crSql = "SELECT MAX(GUEST_ID)+1 AS MAXGSTID FROM FO_GUEST WHERE COMPANY_ID ='" + fnEscapeSqlText(strCompanyID) + "'";
                            cmdTran.CommandText = crSql;
                            strNo = Convert.ToString(cmdTran.ExecuteScalar());
                            wsPGid = Convert.ToInt64(strNo);
                            crSql = " Update FO_Trn_Type Set  TRN_Sno = " + strNo.Trim() + " Where  Company_ID = '" + fnEscapeSqlText(strCompanyID) + "' And Upper(Trn_Ty_ID) = 'G' ";

                            cmdTran.CommandText = crSql;
                            cmdTran.ExecuteNonQuery();
                        }
                        else
                        {
                            crSql = " Update FO_Trn_Type Set  TRN_Sno = " + strNo.Trim() + " Where  Company_ID = '" + fnEscapeSqlText(strCompanyID) + "' And Upper(Trn_Ty_ID) = 'G' ";

                            cmdTran.CommandText = crSql;
                            cmdTran.ExecuteNonQuery();
                        }

                        // The language for a new guest is read from the control table without a
                        // filter, so the first row's DEFAULT_LANG_ID is used.
                        crSql = " Select DEFAULT_LANG_ID From Mst_Inst_Cont";
                        cmdTran.CommandText = crSql;
                        sLanguage = Convert.ToString(cmdTran.ExecuteScalar());

                        //Default Name Indicator

                        if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                        {
                            // With eLastFirst or eDefault the display name becomes "SMITH, JOHN";
                            // with eFirstLast it becomes "JOHN SMITH". SQL LEFT later cuts it to
                            // 40 characters.
                            vGstNm = crResGuest[i].gsLastName.ToUpper().Trim() + ", " + crResGuest[i].gsFirstName.ToUpper().Trim();
                        }
                        else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                        {
                            vGstNm = crResGuest[i].gsFirstName.ToUpper().Trim() + " " + crResGuest[i].gsLastName.ToUpper().Trim();
                        }

                        // The separate name parts are stored trimmed in their original case, and
                        // SQL cuts them to 30 and 40 characters.
                        wsGfnm = crResGuest[i].gsFirstName.Trim();
                        wsGlnm = crResGuest[i].gsLastName.Trim();

                        if (crResGuest[i].gsAdd1Home != null)
                            wsGa1 = crResGuest[i].gsAdd1Home.Trim();
                        if (crResGuest[i].gsAdd2Home != null)
                            wsGa2 = crResGuest[i].gsAdd2Home.Trim();
                        if (crResGuest[i].gsAdd3Home != null)
                            wsGa3 = crResGuest[i].gsAdd3Home.Trim();
                        if (crResGuest[i].gsCityHome != null)
                            wsGcity = crResGuest[i].gsCityHome.Trim();
                        if (crResGuest[i].gsZipHome != null)
                        {
                            wsGzip = crResGuest[i].gsZipHome.Trim();

                            // The postcode is cut to 10 characters here, which matches
                            // LEFT(...,10) in the insert. In the update path this cut is the only
                            // limit.
                            if (wsGzip.Length > 10)
                                wsGzip = wsGzip.Substring(0, 10);
                        }
                        if (crResGuest[i].gsTelRes != null)
                            wsGrtel = crResGuest[i].gsTelRes.Trim();

                        if (crResGuest[i].gsEmail1 != null)
                            wsGeml = crResGuest[i].gsEmail1.Trim();

                        // A missing gender defaults to "M". An empty string is kept as empty.
                        if (crResGuest[i].gsGender != null)
                            wsGgend = crResGuest[i].gsGender.Trim();
                        else
                            wsGgend = "M";

                        // DateTime.MinValue marks an unset birth date and gives NULL. Any other
                        // date is formatted and quoted for SQL.
                        if (crResGuest[i].gsDob != DateTime.MinValue)
                            wsDob = "'" + wsInit.csDate.wFormatDate(crResGuest[i].gsDob, wsInit.csDate.wDateFormat.wSQLDateFormat6) + "'";
                        else
                            wsDob = NullString;

                        // Values are positional and must follow the column list exactly. RES_TEL
                        // receives wsGmob while Mobile, later in the list, receives wsGrtel. C_BY
                        // and C_DT repeat the user and wsStr. A new column needs its value added
                        // at the matching place.
                        crSql = " Insert into Fo_Guest"
                              + "(Company_Id,Guest_Id,Guest_Title_Id,Guest_Nm,O1_Nm,P1_Nm,ADD1,ADD2,ADD3,"
                              + " Place,PIN_CD,COUNTRY_ID,RES_TEL,EMAIL,Lang_Id,Mark_Segment_Id,Guest_Ty_Id,Gend_Id,CNTRY_RES_ID,Update_By,"
                              + " Update_Dt,M1_IND,DOB,DOC_TY_ID,PASS_NO,O_A4,Mobile,Off_Tel,G_S,B1_ID,C1_ID,GUEST_STATUS,GUEST_PARTY_ID,"
                              + " C_TY,C_NO,C_E,N_CC,TT_ID,C_BY,"
                              + " C_DT,D1_ID,GRTX_IND,O_A1,O_A2,O_A3,O_A5,O_A6,O_A7,R_CNT_ID) values('" + fnEscapeSqlText(strCompanyID) + "'," + strNo.Trim() + ""
                              + ",'" + fnEscapeSqlText(wsGtit) + "', LEFT('" + fnEscapeSqlText(vGstNm) + "',40),"
                              + "Left('" + fnEscapeSqlText(wsGfnm) + "',30),Left('" + fnEscapeSqlText(wsGlnm) + "',40),"
                              + "Left('" + fnEscapeSqlText(wsGa1) + "',40),Left('" + fnEscapeSqlText(wsGa2) + "',40),"
                              + "Left('" + fnEscapeSqlText(wsGa3) + "',40),Left('" + fnEscapeSqlText(wsGcity) + "',25),"
                              + "Left('" + fnEscapeSqlText(wsGzip) + "',10)," + crResrGcntr + ","
                              + "Left('" + fnEscapeSqlText(wsGmob) + "',40),Left('" + fnEscapeSqlText(wsGeml) + "',200)"
                              + ",'" + fnEscapeSqlText(sLanguage) + "','" + fnEscapeSqlText(wsMksgt) + "'"
                              + ",'" + fnEscapeSqlText(wsGTy) + "','" + fnEscapeSqlText(wsGgend) + "'"
                              + ", " + crResrGNat + ",Left('" + fnEscapeSqlText(CRSUserID) + "',6),"
                              + "" + wsStr + ",1," + wsDob + "";
                        // In order, these values fill DOC_TY_ID, PASS_NO, O_A4, Mobile, Off_Tel,
                        // G_S, B1_ID, C1_ID, GUEST_STATUS and GUEST_PARTY_ID.
                        crSql += ",'" + fnEscapeSqlText(wsDocTy) + "','" + fnEscapeSqlText(wsDocNo) + "','" + fnEscapeSqlText(wsProf) + "','" + fnEscapeSqlText(wsGrtel) + "','" + fnEscapeSqlText(wsGotel) + "','" + fnEscapeSqlText(wsG_Sal) + "'"
                            + ",'" + fnEscapeSqlText(wsBinst) + "','" + fnEscapeSqlText(wsBsrc) + "',"
                            + "'" + fnEscapeSqlText(wsGuestSta) + "'" + ",'" + fnEscapeSqlText(crCompanyCode) + "'";

                        // C_TY, C_NO, C_E, N_CC and TT_ID are filled only when e4_ind is "1".
                        // Otherwise each is NULL, and an empty value also becomes NULL instead of
                        // an empty string.
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCctype.Trim() != "")
                                crSql += ",'" + fnEscapeSqlText(wsCctype.Trim()) + "'";
                            else
                                crSql += ",NULL";
                        }
                        else
                            crSql += ",NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            // C_NO receives the masked number, because wsCcnum was replaced after
                            // encryption.
                            if (wsCcnum.Trim() != "")
                                crSql += ",'" + fnEscapeSqlText(wsCcnum.Trim()) + "'";
                            else
                                crSql += ",NULL";
                        }
                        else
                            crSql += ",NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcexp.Trim() != "")
                                crSql += ",'" + fnEscapeSqlText(wsCcexp.Trim()) + "'";
                            else
                                crSql += ",NULL";
                        }
                        else
                            crSql += ",NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcname.Trim() != "")
                                crSql += ",'" + fnEscapeSqlText(wsCcname.Trim()) + "'";
                            else
                                crSql += ",NULL";
                        }
                        else
                            crSql += ",NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            // TT_ID receives the encrypted full number produced earlier for this
                            // guest.
                            if (crCCNoEnc.Trim() != "")
                                crSql += ",'" + fnEscapeSqlText(crCCNoEnc.Trim()) + "'";
                            else
                                crSql += ",NULL";
                        }
                        else
                            crSql += ",NULL";

                        // The created-by user and time come next, then the loyalty and green tax
                        // values, which are already quoted or NULL.
                        crSql += ",'" + fnEscapeSqlText(CRSUserID) + "'," + wsStr + "," + wsLoyalty_Id + "," + wsGreenTax_Id + "";

                        // The six ws GW fields fill O_A1, O_A2, O_A3, O_A5, O_A6 and O_A7. The
                        // last value, for R_CNT_ID, repeats the country.
                        crSql += ",'" + fnEscapeSqlText(wsGWa1) + "','" + fnEscapeSqlText(wsGWa2) + "','" + fnEscapeSqlText(wsGWa3) + "','" + fnEscapeSqlText(wsGWcity) + "','" + fnEscapeSqlText(wsGWzip) + "','" + fnEscapeSqlText(wsGWcntr) + "'," + crResrGcntr + "";

                        crSql += ")";

                        cmdTran.CommandText = crSql;
                        cmdTran.ExecuteNonQuery();
                    }
                    else if (isRecord == true)
                    {
                        //Default Name Indicator

                        if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                        {
                            vGstNm = crResGuest[i].gsLastName.ToUpper().Trim() + ", " + crResGuest[i].gsFirstName.ToUpper().Trim();
                        }
                        else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                        {
                            vGstNm = crResGuest[i].gsFirstName.ToUpper().Trim() + " " + crResGuest[i].gsLastName.ToUpper().Trim();
                        }

                        // This branch repeats the field preparation of the insert branch, so a
                        // change in one usually needs the same change in the other.
                        wsGfnm = crResGuest[i].gsFirstName.Trim();
                        wsGlnm = crResGuest[i].gsLastName.Trim();

                        if (crResGuest[i].gsAdd1Home != null)
                            wsGa1 = crResGuest[i].gsAdd1Home.Trim();
                        if (crResGuest[i].gsAdd2Home != null)
                            wsGa2 = crResGuest[i].gsAdd2Home.Trim();
                        if (crResGuest[i].gsAdd3Home != null)
                            wsGa3 = crResGuest[i].gsAdd3Home.Trim();
                        if (crResGuest[i].gsCityHome != null)
                            wsGcity = crResGuest[i].gsCityHome.Trim();
                        if (crResGuest[i].gsZipHome != null)
                        {
                            wsGzip = crResGuest[i].gsZipHome.Trim();
                            if (wsGzip.Length > 10)
                                wsGzip = wsGzip.Substring(0, 10);
                        }

                        if (crResGuest[i].gsTelRes != null)
                            wsGrtel = crResGuest[i].gsTelRes.Trim();

                        if (crResGuest[i].gsEmail1 != null)
                            wsGeml = crResGuest[i].gsEmail1.Trim();

                        if (crResGuest[i].gsGender != null)
                            wsGgend = crResGuest[i].gsGender.Trim();
                        else
                            wsGgend = "M";
                        if (crResGuest[i].gsDob != DateTime.MinValue)
                            wsDob = "'" + wsInit.csDate.wFormatDate(crResGuest[i].gsDob, wsInit.csDate.wDateFormat.wSQLDateFormat6) + "'";
                        else
                            wsDob = NullString;

                        // The update always rewrites M1_IND, the display name and both name parts.
                        // Most other columns change only when the new value is non-empty, so blank
                        // input keeps what the stored row holds.
                        crSql = " update " +
                                "  Fo_Guest set M1_IND=1 " +
                                "  ,Guest_Nm=LEFT('" + fnEscapeSqlText(vGstNm) + "',40),"
                                + " O1_NM=LEFT('" + fnEscapeSqlText(wsGfnm) + "',30),"
                                + "P1_NM=LEFT('" + fnEscapeSqlText(wsGlnm.Trim()) + "',40)";

                        if (wsProf != "")
                            crSql += ",O_A4='" + fnEscapeSqlText(wsProf) + "'";

                        if (wsDob != NullString)
                            crSql += ",DOB=" + wsDob + "";
                        if (wsDocTy != "")
                            crSql += ",DOC_TY_ID='" + fnEscapeSqlText(wsDocTy) + "'";
                        if (wsDocNo != "")
                            crSql += ",PASS_NO='" + fnEscapeSqlText(wsDocNo) + "'";
                        if (wsGtit != "")
                            crSql += ",Guest_Title_Id='" + fnEscapeSqlText(wsGtit) + "'";
                        // CNTRY_RES_ID follows the country value. With no country, it, COUNTRY_ID
                        // and R_CNT_ID are set to NULL, unlike the other optional columns.
                        if (wsGNat != "")
                            crSql += ",CNTRY_RES_ID=" + crResrGNat + "";
                        else
                            crSql += ",CNTRY_RES_ID=NULL";

                        if (wsGa1 != "")
                            crSql += ",ADD1=Left('" + fnEscapeSqlText(wsGa1) + "',40)";
                        if (wsGa2 != "")
                            crSql += ",ADD2=Left('" + fnEscapeSqlText(wsGa2) + "',40)";
                        if (wsGa3 != "")
                            crSql += ",ADD3=Left('" + fnEscapeSqlText(wsGa3) + "',40)";
                        if (wsGcity != "")
                            crSql += ",PLACE=LEFT('" + fnEscapeSqlText(wsGcity) + "',25)";
                        if (wsGzip != "")
                            crSql += ",PIN_CD='" + fnEscapeSqlText(wsGzip) + "'";
                        // RES_TEL gets wsGmob and MOBILE gets wsGrtel, the same mapping as in the
                        // insert.
                        if (wsGmob != "")
                            crSql += ",RES_TEL='" + fnEscapeSqlText(wsGmob) + "'";
                        if (wsGeml != "")
                            crSql += ",EMAIL='" + fnEscapeSqlText(wsGeml) + "'";
                        if (wsGcntr != "")
                            crSql += ",COUNTRY_ID=" + crResrGcntr + ",R_CNT_ID=" + crResrGcntr + "";
                        else
                            crSql += ",COUNTRY_ID=NULL,R_CNT_ID=NULL";

                        if (wsGrtel != "")
                            crSql += ",MOBILE='" + fnEscapeSqlText(wsGrtel) + "'";

                        if (wsGotel != "")
                            crSql += ",OFF_TEL='" + fnEscapeSqlText(wsGotel) + "'";

                        if (wsG_Sal != "")
                            crSql += ",G_S='" + fnEscapeSqlText(wsG_Sal) + "'";


                        // The market segment, guest type, B1_ID, C1_ID, status and party id are
                        // always overwritten, even with empty strings.
                        crSql += ",Mark_Segment_Id='" + fnEscapeSqlText(wsMksgt) + "',Guest_Ty_Id='" + fnEscapeSqlText(wsGTy) + "'"
                            + ",B1_ID='" + fnEscapeSqlText(wsBinst) + "',C1_ID='" + fnEscapeSqlText(wsBsrc) + "'"
                            + ",GUEST_STATUS='" + fnEscapeSqlText(wsGuestSta) + "'"
                            + ",Guest_Party_Id='" + fnEscapeSqlText(crCompanyCode) + "'";

                        // Unlike the other optional fields, the card columns are set to NULL when
                        // e4_ind is not "1" or the value is empty. An update can therefore clear
                        // stored card data.
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCctype.Trim() != "")
                                crSql += ",C_TY='" + fnEscapeSqlText(wsCctype.Trim()) + "'";
                            else
                                crSql += ",C_TY = NULL";
                        }
                        else
                            crSql += ",C_TY = NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcnum.Trim() != "")
                                crSql += ",C_NO='" + fnEscapeSqlText(wsCcnum.Trim()) + "'";
                            else
                                crSql += ",C_NO = NULL";
                        }
                        else
                            crSql += ",C_NO = NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcexp.Trim() != "")
                                crSql += ",C_E='" + fnEscapeSqlText(wsCcexp.Trim()) + "'";
                            else
                                crSql += ",C_E = NULL";
                        }
                        else
                            crSql += ",C_E = NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcname.Trim() != "")
                                crSql += ",N_CC='" + fnEscapeSqlText(wsCcname.Trim()) + "'";
                            else
                                crSql += ",N_CC = NULL";
                        }
                        else
                            crSql += ",N_CC = NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (crCCNoEnc.Trim() != "")
                                crSql += ",TT_ID='" + fnEscapeSqlText(crCCNoEnc.Trim()) + "'";
                            else
                                crSql += ",TT_ID = NULL";
                        }
                        else
                            crSql += ",TT_ID = NULL";

                        // The loyalty and green tax columns are always written and become NULL
                        // when their value is empty.
                        crSql += " , UPDATE_BY = '" + fnEscapeSqlText(CRSUserID) + "', UPDATE_DT = " + wsStr + ""
                            + ",D1_ID=" + wsLoyalty_Id + "" + ",GRTX_IND=" + wsGreenTax_Id + "";

                        // The O_A address columns are always overwritten, including with empty
                        // strings.
                        crSql += ",O_A1 = '" + fnEscapeSqlText(wsGWa1) + "',O_A2 = '" + fnEscapeSqlText(wsGWa2) + "',O_A3 = '" + fnEscapeSqlText(wsGWa3) + "',"
                            + "O_A5 = '" + fnEscapeSqlText(wsGWcity) + "',O_A6 = '" + fnEscapeSqlText(wsGWzip) + "',O_A7 = '" + fnEscapeSqlText(wsGWcntr) + "'";

                        // The row is targeted by company and wsPGid, the id taken from the first
                        // search match.
                        crSql += " where Company_ID = '" + fnEscapeSqlText(strCompanyID) + "' And  Guest_Id = " + wsPGid + "";

                        cmdTran.CommandText = crSql;

                        cmdTran.ExecuteNonQuery();

                    }
                }

                #endregion CreateUpdate Guest

            }
            catch (Exception NLException)
            {

                // Only the text of the original exception survives, inside the new exception's
                // message.
                throw new Exception(NLException.ToString());
            }
            // An empty string means every guest was saved. The only non-empty result is the id
            // failure message above.
            return "";
        }

        /// <summary>
        /// Each single quote is doubled, so O'Neil becomes O''Neil inside a quoted SQL literal.
        /// Callers add the surrounding quotes themselves. A null input returns null, which string
        /// concatenation treats as empty text.
        /// </summary>
        private static string fnEscapeSqlText(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }
    }

}
