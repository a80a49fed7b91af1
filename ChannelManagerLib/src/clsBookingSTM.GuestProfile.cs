using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using CommonFunction;
using System.Xml.Serialization;
using System.Security.Cryptography;
using EncryptDecypt;
using wsInit;
using System.Data.SqlTypes;
using Microsoft.Win32;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Net.NetworkInformation;


namespace ChannelManagerLib
{
    public partial class clsBookingSTM
    {
        /// <summary>
        /// Returns "" when all guests are stored, or "Can't create Guest Id" when id allocation
        /// fails or any unhandled exception occurs. Statements already run for earlier guests are
        /// not undone here. Ids and field values set for a guest stay in wsPGid and the other ws*
        /// fields after the call.
        /// </summary>
        private string CreateGuest(SqlCommand cmdTran, CommonFunction.GreenwichMeanTime objGlobTime)
        {
            string gsSQl;
            string gstid;
            Boolean gstFlag;
           

            #region "Guest Declaration"

            // Holds the title id found by the FO_GUEST_INFORM lookups; it is reset for each guest.
            string gstggids = "";
            // Company id used in place of crCompanyID when both indicators in MST_INST_CONT are 1,
            // so guests from every company share one profile pool.
            string wsprf = "WS";
            
                DataTable gstdtInst = new DataTable();
                SqlDataAdapter gstdaInst;
                string gsTelRes = "";
                string gsEmail1 = "";

                string caller = "";
                CRSUserID = crUser;
                // Literal SQL NULL token, concatenated unquoted into statements where a value is
                // missing.
                string gstNullVal = "NULL";
                Int16 gstOTAIndC1 = 0;
                Int16 gstOTAInd = 0;
                string gstsourceCompanyid = "";
                string GROUPGUEST = "";
                string GrendTaxGuest = "";
                // Set when a guest has neither phone nor email, so a name-only search result is
                // not trusted and a new guest row is created instead.
                bool FLAGNOIDMATCH = false;
                DataTable gstdtGst = new DataTable();
                
                #endregion
                

            try
            {
              

                // Only the first row of MST_INST_CONT is used. An empty table makes Rows[0] throw,
                // and the outer catch turns that into the failure text.
                gsSQl = "SELECT ISNULL(C1_IND,0) AS C1_IND, ISNULL(J1_IND,0) AS J1_IND FROM MST_INST_CONT";
                gstdtInst = new DataTable();
                cmdTran.CommandText = gsSQl;
                SqlDataReader gstReaderInst = cmdTran.ExecuteReader();
                gstdtInst.Load(gstReaderInst);
                gstOTAIndC1 = Convert.ToInt16(gstdtInst.Rows[0]["C1_IND"].ToString().Trim());
                gstOTAInd = Convert.ToInt16(gstdtInst.Rows[0]["J1_IND"].ToString().Trim());


                // Both indicators must be 1 for the shared pool. For example, C1_IND=1 with
                // J1_IND=0 keeps guests under crCompanyID.
                if (gstOTAIndC1 == 1 && gstOTAInd == 1)
                    gstsourceCompanyid = wsprf;
                else
                    gstsourceCompanyid = crCompanyID;

                // Reads the channel flag that controls whether card columns are written. Any error
                // here is swallowed, so e4_ind keeps its earlier value. A missing row gives ""
                // because Convert.ToString of null is empty.
                try
                {
                    crSql = "SELECT ISNULL(E_ID,'') AS E_ID FROM YYINTM0105 WHERE COMPANY_ID='" + fnGuestSqlText(crCompanyID) + "' AND CM_ID='" + fnGuestSqlText(crGdsCode) + "'";
                    cmdTran.CommandText = crSql;
                    e4_ind = Convert.ToString(cmdTran.ExecuteScalar());
                }
                catch (Exception Ex)
                {

                }
                caller = "";
                // The GMT timestamp is fetched once and reused as the create and update time for
                // every guest in the loop.
                string gstGmtCrDT = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");
                string gstGmttime = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.ISt, gstGmtCrDT, ref caller);
                // Each pass works on one incoming guest and either updates a matched row or
                // inserts a new one.
                for (int i = 0; i < crResGuest.Length; i++)
                {
                    gsTelRes = "";
                    gsEmail1 = "";
                    FLAGNOIDMATCH = false;
                    // Card fields are cleared only for later guests, so a card from guest 0 is not
                    // carried onto guest 1. For guest 0, a null source field leaves whatever value
                    // the field held before the call.
                    if (i > 0)
                    {
                        wsCctype = "";
                        wsCcnum = "";
                        wsCcexp = "";
                        wsCcName = "";
                    }
                    if (crResGuest[i].gsTelRes != null)
                        gsTelRes = crResGuest[i].gsTelRes.Trim();
                    if (crResGuest[i].gsEmail1 != null)
                        gsEmail1 = crResGuest[i].gsEmail1.Trim();

                    try
                    {
                        // The card type is cut to 6 characters and the number to 20 before masking
                        // and encryption, so the encrypted value is of the cut number.
                        if (crResGuest[i].gsCardType != null)
                        {
                            wsCctype = crResGuest[i].gsCardType;
                            if (wsCctype.Length > 6)
                                wsCctype = wsCctype.Substring(0, 6);
                        }
                        if (crResGuest[i].gsCardNo != null)
                        {
                            wsCcnum = crResGuest[i].gsCardNo;
                            if (wsCcnum.Length > 20)
                                wsCcnum = wsCcnum.Substring(0, 20);
                        }
                        // An empty expiry string is ignored as well as a null one, so the previous
                        // wsCcexp stays.
                        if (crResGuest[i].gsCardExp != null)
                        {
                            if (crResGuest[i].gsCardExp != "")
                                wsCcexp = crResGuest[i].gsCardExp;
                        }
                        if (crResGuest[i].gsCardHolderName != null)
                            wsCcName = crResGuest[i].gsCardHolderName;

                        ClsEncryptDecrypt objEnDeSC = new ClsEncryptDecrypt();

                        string gsCheckNum = wsCcnum;
                        string gsMask = "";
                        int witercount = 0;
                        // The encrypted value is reset for every guest, so an empty card number
                        // yields an empty TT_ID value.
                        wsCcenc = "";
                        if (gsCheckNum.Length > 0)
                        {
                            // Numbers of 4 characters or fewer are stored unmasked. For a
                            // 12-character number, witercount is 8, the last 4 characters are
                            // kept, and 8 stars are prefixed, giving "********" plus the last
                            // four.
                            if (gsCheckNum.Length > 4)
                            {
                                witercount = gsCheckNum.Length - 4;

                                gsCheckNum = gsCheckNum.Substring(witercount, 4);

                                for (int k = 0; k < witercount; k++)
                                {
                                    gsMask = gsMask + "*";
                                }
                                gsCheckNum = gsMask + gsCheckNum;
                            }
                            wsCcenc = objEnDeSC.fnEncrypt(wsCcnum, "ENGLISH");
                            // Keeps only the text before the first NUL character of the encrypted
                            // string.
                            wsCcenc = wsCcenc.Split(Convert.ToChar("\0"))[0];

                            wsCcnum = gsCheckNum;
                        }
                    }
                    catch (Exception Ex)
                    {
                        // On any card-handling error the number is blanked, the error is logged,
                        // and processing of this guest continues without stopping the loop.
                        wsCcnum = "";
                        try
                        {
                            ClsDataBaseLog objLogFb = new ClsDataBaseLog();
                            objLogFb.fnCreateLogtoDB(Ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    // The input length picks the lookup column: 2 characters search ISO_CD2, 3
                    // search ISO_CD3, and anything else is matched against COUNTRY_NM. No match
                    // gives "", which later becomes SQL NULL.
                    if (crResGuest[i].gsCountry != null)
                    {
                        if (crResGuest[i].gsCountry.Trim() != "")
                        {
                            int strsplcount = crResGuest[i].gsCountry.Length;
                            if (strsplcount == 2)
                                crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD2='" + fnGuestSqlText(crResGuest[i].gsCountry.Trim()) + "'";
                            else if (strsplcount == 3)
                                crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD3='" + fnGuestSqlText(crResGuest[i].gsCountry.Trim()) + "'";

                            else
                                crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE COUNTRY_NM='" + fnGuestSqlText(crResGuest[i].gsCountry.Trim()) + "'";

                            cmdTran.CommandText = crSql;
                            wsGcntr = Convert.ToString(cmdTran.ExecuteScalar());
                        }

                        else
                            wsGcntr = fnGetCountryID(cmdTran);

                    }
                    else
                        wsGcntr = fnGetCountryID(cmdTran);

                    if (crResGuest[i].gsNation != null)
                    {
                        if (crResGuest[i].gsNation.Trim() != "")
                            wsGNat = crResGuest[i].gsNation;
                        else
                            wsGNat = wsGcntr;
                    }
                    else
                        wsGNat = wsGcntr;

                    // After this assignment wsGNat always equals wsGcntr, whatever gsNation held.
                    // So the update's CNTRY_RES_ID branch depends only on the resolved country.
                    wsGNat = wsGcntr;



                    // The search is chosen by which name parts are present. Each of the three name
                    // cases then narrows by phone OR email, email only, phone only, or name alone.
                    // Every combination sets crSql. A null first or last name throws on Trim and
                    // ends in the outer catch.
                    if (crResGuest[i].gsFirstName.Trim() == "")
                    {
                        if (gsTelRes != "" && gsEmail1 != "")
                        {
                            // With only a last name, the search requires O1_NM to be empty or NULL
                            // so that guests with a first name do not match.
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + gstsourceCompanyid + "' And ISNULL(O1_NM,'') ='' And P1_Nm='" + fnGuestSqlText(crResGuest[i].gsLastName.Trim()) + "' AND (MOBILE='" + fnGuestSqlText(crResGuest[i].gsTelRes.Trim()) + "' OR EMAIL='" + fnGuestSqlText(crResGuest[i].gsEmail1.Trim()) + "')";
                        }
                        else if (gsTelRes == "" && gsEmail1 == "")
                        {
                            FLAGNOIDMATCH = true;
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + gstsourceCompanyid + "' And ISNULL(O1_NM,'') ='' And P1_Nm='" + fnGuestSqlText(crResGuest[i].gsLastName.Trim()) + "'";
                        }
                        else if (gsTelRes == "" && gsEmail1 != "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + gstsourceCompanyid + "' And ISNULL(O1_NM,'') ='' And P1_Nm='" + fnGuestSqlText(crResGuest[i].gsLastName.Trim()) + "' AND EMAIL='" + fnGuestSqlText(crResGuest[i].gsEmail1.Trim()) + "'";
                        }
                        else if (gsTelRes != "" && gsEmail1 == "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + gstsourceCompanyid + "' And ISNULL(O1_NM,'') ='' And P1_Nm='" + fnGuestSqlText(crResGuest[i].gsLastName.Trim()) + "' AND MOBILE='" + fnGuestSqlText(crResGuest[i].gsTelRes.Trim()) + "'";
                        }
                    }
                    else if (crResGuest[i].gsFirstName.Trim() != "" && crResGuest[i].gsLastName.Trim() != "")
                    {
                        if (gsTelRes != "" && gsEmail1 != "")
                        {
                            // When both phone and email are given, a stored guest matching either
                            // one counts as the same person.
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + gstsourceCompanyid + "' And O1_Nm ='" + fnGuestSqlText(crResGuest[i].gsFirstName.Trim()) + "' And P1_Nm='" + fnGuestSqlText(crResGuest[i].gsLastName.Trim()) + "' AND (MOBILE='" + fnGuestSqlText(crResGuest[i].gsTelRes.Trim()) + "' OR EMAIL='" + fnGuestSqlText(crResGuest[i].gsEmail1.Trim()) + "')";
                        }
                        else if (gsTelRes == "" && gsEmail1 == "")
                        {
                            FLAGNOIDMATCH = true;
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + gstsourceCompanyid + "' And O1_Nm ='" + fnGuestSqlText(crResGuest[i].gsFirstName.Trim()) + "' And P1_Nm='" + fnGuestSqlText(crResGuest[i].gsLastName.Trim()) + "'";
                        }
                        else if (gsTelRes == "" && gsEmail1 != "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + gstsourceCompanyid + "' And O1_Nm ='" + fnGuestSqlText(crResGuest[i].gsFirstName.Trim()) + "' And P1_Nm='" + fnGuestSqlText(crResGuest[i].gsLastName.Trim()) + "' AND EMAIL='" + fnGuestSqlText(crResGuest[i].gsEmail1.Trim()) + "'";
                        }
                        else if (gsTelRes != "" && gsEmail1 == "")
                        {
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + gstsourceCompanyid + "' And O1_Nm ='" + fnGuestSqlText(crResGuest[i].gsFirstName.Trim()) + "' And P1_Nm='" + fnGuestSqlText(crResGuest[i].gsLastName.Trim()) + "' AND MOBILE='" + fnGuestSqlText(crResGuest[i].gsTelRes.Trim()) + "'";
                        }

                    }
                    else if (crResGuest[i].gsLastName.Trim() == "" && crResGuest[i].gsFirstName.Trim() != "")
                    {
                        if (gsTelRes != "" && (gsEmail1 != ""))
                        {
                            // With only a first name, the stored last name must be exactly '' (a
                            // NULL P1_NM does not match here, unlike the first-name case).
                            crSql = " Select GUEST_ID From FO_GUEST Where Company_ID  = '" + gstsourceCompanyid + "' And O1_Nm ='" + fnGuestSqlText(crResGuest[i].gsFirstName.Trim()) + "' And P1_Nm='' AND (MOBILE='" + fnGuestSqlText(crResGuest[i].gsTelRes.Trim()) + "' OR EMAIL='" + fnGuestSqlText(crResGuest[i].gsEmail1.Trim()) + "')";
                        }
                        else if (gsTelRes == "" && (gsEmail1 == ""))
                        {
                            FLAGNOIDMATCH = true;
                            crSql = " Select GUEST_ID From FO_GUEST Where  Company_ID  = '" + gstsourceCompanyid + "' And O1_Nm='" + fnGuestSqlText(crResGuest[i].gsFirstName.Trim()) + "'  And P1_Nm=''";
                        }
                        else if (gsTelRes == "" && (gsEmail1 != ""))
                        {
                            crSql = " Select GUEST_ID From FO_GUEST Where  Company_ID  = '" + gstsourceCompanyid + "' And O1_Nm='" + fnGuestSqlText(crResGuest[i].gsFirstName.Trim()) + "' And P1_Nm='' AND EMAIL='" + fnGuestSqlText(crResGuest[i].gsEmail1.Trim()) + "'";
                        }
                        else if (gsTelRes != "" && (gsEmail1 == ""))
                        {
                            crSql = " Select GUEST_ID From FO_GUEST  Where  Company_ID  = '" + gstsourceCompanyid + "' And O1_Nm='" + fnGuestSqlText(crResGuest[i].gsFirstName.Trim()) + "'  And P1_Nm='' AND MOBILE='" + fnGuestSqlText(crResGuest[i].gsTelRes.Trim()) + "'";
                        }

                    }

                    cmdTran.CommandText = crSql;
                    SqlDataReader gstReader = cmdTran.ExecuteReader();
                    // The same table is reused for every guest, so it is cleared before loading
                    // this guest's search result.
                    gstdtGst.Clear();
                    gstdtGst.Load(gstReader);



                    gstggids = "";
                    // The title lookup runs only while wsGtit is empty. It tries the title named
                    // by a single space first and then 'Mr.'. Once found, the id stays in wsGtit
                    // and is reused for the remaining guests.
                    if (wsGtit == "")
                    {
                        try
                        {
                            crSql = "SELECT GUEST_INFORM_ID FROM FO_GUEST_INFORM WHERE COMPANY_ID='" + gstsourceCompanyid + "' AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_NM  = ' '";
                            cmdTran.CommandText = crSql;
                            gstggids = Convert.ToString(cmdTran.ExecuteScalar()).Trim();
                        }
                        catch (Exception Ex)
                        {

                        }
                        if (gstggids == "")
                        {
                            crSql = "SELECT GUEST_INFORM_ID FROM FO_GUEST_INFORM WHERE COMPANY_ID='" + gstsourceCompanyid + "' AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_NM  = RTRIM('Mr.')";
                            cmdTran.CommandText = crSql;
                            gstggids = Convert.ToString(cmdTran.ExecuteScalar()).Trim();
                        }
                        wsGtit = gstggids.ToString();
                    }

                    // Loyalty and green-tax values become quoted literals or the bare NULL token,
                    // because they are spliced unquoted into the INSERT and UPDATE statements.
                    if (wsLoyalty != "")
                        GROUPGUEST = "'" + fnGuestSqlText(wsLoyalty) + "'";
                    else
                        GROUPGUEST = "NULL";


                    if (wsGreenTax != "")
                        GrendTaxGuest = "'" + fnGuestSqlText(wsGreenTax) + "'";
                    else
                        GrendTaxGuest = "NULL";

                    gstFlag = false;

                    // With several matching rows, only the first row's GUEST_ID is used.
                    if (gstdtGst.Rows.Count > 0 && !FLAGNOIDMATCH)
                    {
                        gstid = gstdtGst.Rows[0]["GUEST_ID"].ToString();
                        wsPGid = Convert.ToInt64(gstid);
                        gstFlag = true;
                    }

                    string gsCtst = "";
                    string gsCtit = "";
                    // gsCtst is the quoted country id or NULL. gsCtit copies it and feeds
                    // CNTRY_RES_ID, so residence country always equals country here.
                    if (wsGcntr != "")
                        gsCtst = "'" + fnGuestSqlText(wsGcntr) + "'";
                    else
                        gsCtst = gstNullVal ?? "";

                    gsCtit = gsCtst;

                    if (gstFlag == false)
                    {
                        // FOTrnSno supplies the next 'G' serial for the company. The probe below
                        // checks whether that id is already taken in FO_GUEST.
                        gstid = FOTrnSno("G", cmdTran, gstsourceCompanyid).ToString();
                        wsPGid = Convert.ToInt64(gstid);
                        if (gstid == "")
                        {
                            return "Can't create Guest Id";
                        }
                        crSql = " Select Guest_Id from FO_Guest Where Company_Id = '" + gstsourceCompanyid + "' And  Guest_Id = '" + gstid.Trim() + "' ";
                        cmdTran.CommandText = crSql;
                        gstdaInst = new SqlDataAdapter(cmdTran);
                        DataSet gstDs = new DataSet();
                        gstdaInst.Fill(gstDs);
                        // No existing row means the serial is free (gstFlag true). A row means the
                        // id collides and a new one must be taken from the table itself.
                        if (gstDs.Tables[0].Rows.Count == 0)
                            gstFlag = true;
                        else
                            gstFlag = false;

                        if (!gstFlag)
                        {

                            // On a collision the id becomes MAX(GUEST_ID)+1 for the company. In
                            // both branches the chosen id is written back to FO_Trn_Type so the
                            // serial counter matches the id actually used.
                            crSql = "SELECT MAX(GUEST_ID)+1 AS MAXGSTID FROM FO_GUEST WHERE COMPANY_ID ='" + gstsourceCompanyid + "'";
                            cmdTran.CommandText = crSql;
                            gstid = Convert.ToString(cmdTran.ExecuteScalar());
                            wsPGid = Convert.ToInt64(gstid);

                            crSql = " Update FO_Trn_Type Set  TRN_Sno = " + gstid.Trim() + " Where  Company_ID = '" + gstsourceCompanyid + "' And Upper(Trn_Ty_ID) = 'G' ";

                            gsSQl = crSql;
                            cmdTran.CommandText = gsSQl;
                            cmdTran.ExecuteNonQuery();
                        }
                        else
                        {
                            crSql = " Update FO_Trn_Type Set  TRN_Sno = " + gstid.Trim() + " Where  Company_ID = '" + gstsourceCompanyid + "' And Upper(Trn_Ty_ID) = 'G' ";

                            gsSQl = crSql;
                            cmdTran.CommandText = gsSQl;
                            cmdTran.ExecuteNonQuery();
                        }
                        //To find Default Language
                        gsSQl = " Select DEFAULT_LANG_ID From Mst_Inst_Cont";
                        cmdTran.CommandText = gsSQl;
                        // The default language is read again for each new guest and stored in
                        // sLanguage for the Lang_Id column.
                        sLanguage = Convert.ToString(cmdTran.ExecuteScalar());

                        //For Finding GuestNM Name
                        if (DefaultNameInd == 1 || DefaultNameInd == 0)
                            vGstNm = (crResGuest[i].gsLastName.ToUpper().Trim() + ", " + crResGuest[i].gsFirstName.ToUpper().Trim());
                        else if (DefaultNameInd == 2)
                            vGstNm = (crResGuest[i].gsFirstName.ToUpper().Trim() + " " + crResGuest[i].gsLastName.ToUpper().Trim());

                        wsGfnm = crResGuest[i].gsFirstName.Trim();
                        wsGlnm = crResGuest[i].gsLastName.Trim();

                        // Address, city, zip, phone and email fields are overwritten only when the
                        // source is non-null. A null source keeps the field's earlier value,
                        // possibly one set for a previous guest.
                        if (crResGuest[i].gsAdd1Home != null)
                            wsGa1 = crResGuest[i].gsAdd1Home.Trim();
                        if (crResGuest[i].gsAdd2Home != null)
                            wsGa2 = crResGuest[i].gsAdd2Home.Trim();
                        if (crResGuest[i].gsAdd3Home != null)
                            wsGa3 = crResGuest[i].gsAdd3Home.Trim();

                        if (crResGuest[i].gsCityHome != null)
                            wsGcity = crResGuest[i].gsCityHome.Trim();
                        if (crResGuest[i].gsZipHome != null)
                            wsGzip = crResGuest[i].gsZipHome.Trim();

                        if (crResGuest[i].gsTelRes != null)
                            wsGrtel = crResGuest[i].gsTelRes.Trim();
                        if (crResGuest[i].gsEmail1 != null)
                            wsGeml = crResGuest[i].gsEmail1.Trim();

                        // A missing gender defaults to "M".
                        if (crResGuest[i].gsGender != null)
                            wsGgend = crResGuest[i].gsGender.Trim();
                        else
                            wsGgend = "M";

                        // DateTime.MinValue marks an unset birth date and becomes the NULL token.
                        // Otherwise the date is quoted in Fmt20 format.
                        if (crResGuest[i].gsDob != DateTime.MinValue)
                            wsDob = "'" + csDate.wFormatDate(crResGuest[i].gsDob, csDate.wDateFormat.Fmt20) + "'";
                        else
                            wsDob = gstNullVal ?? "";


                        // Column and value order must stay aligned: RES_TEL takes wsGmob while
                        // Mobile takes the trimmed gsTelRes, and CNTRY_RES_ID and R_CNT_ID both
                        // take the country. LEFT() trims values to the column widths inside SQL,
                        // and Update_By is cut to 6 characters.
                        crSql = " Insert into Fo_Guest(Company_Id,Guest_Id,Guest_Title_Id,Guest_Nm,O1_Nm,P1_Nm,ADD1,ADD2,ADD3, Place,PIN_CD,COUNTRY_ID,RES_TEL,EMAIL,Lang_Id,Mark_Segment_Id,Guest_Ty_Id,Gend_Id,CNTRY_RES_ID,Update_By, Update_Dt,Cr_G_ID,M1_IND,DOB,DOC_TY_ID,PASS_NO,O_A4,Mobile,Off_Tel,G_S,B1_ID,C1_ID,GUEST_STATUS,GUEST_PARTY_ID, C_TY,C_NO,C_E,N_CC,TT_ID,C_BY, C_DT,D1_ID,GRTX_IND,O_A1,O_A2,O_A3,O_A5,O_A6,O_A7,R_CNT_ID) values('" + gstsourceCompanyid + "'," + gstid.Trim() + ",'" + wsGtit + "'"
                                + ", LEFT('" + fnGuestSqlText(vGstNm) + "',40),Left('" + fnGuestSqlText(wsGfnm) + "',30),Left('" + fnGuestSqlText(wsGlnm) + "',40)"
                                                        + ",Left('" + fnGuestSqlText(wsGa1) + "',40),Left('" + fnGuestSqlText(wsGa2) + "',40),Left('" + fnGuestSqlText(wsGa3) + "',40),Left('" + fnGuestSqlText(wsGcity) + "',25),Left('" + fnGuestSqlText(wsGzip) + "',10)"
                                                        + "," + gsCtst + ",Left('" + fnGuestSqlText(wsGmob) + "',40),Left('" + fnGuestSqlText(wsGeml) + "',40)"
                                                        + ",'" + fnGuestSqlText(sLanguage) + "','" + fnGuestSqlText(wsMksgt) + "','" + fnGuestSqlText(wsGTy) + "'"
                                                        + ", '" + fnGuestSqlText(wsGgend) + "'," + gsCtit + ",Left('" + fnGuestSqlText(CRSUserID) + "',6)," + gstGmttime + "," + wsCGid + ",1," + wsDob + " ";

                        crSql = crSql + ",'" + fnGuestSqlText(wsDocTy) + "','" + fnGuestSqlText(wsDocNo) + "','" + fnGuestSqlText(wsProf) + "'" + ",'" + fnGuestSqlText(gsTelRes) + "'" + ",'" + fnGuestSqlText(wsGotel) + "'"
                                                            + ",'" + fnGuestSqlText(wsG_Sal) + "','" + fnGuestSqlText(wsBinst) + "','" + fnGuestSqlText(wsBsrc) + "','"
                                                            + fnGuestSqlText(wsGuestSta) + "','" + fnGuestSqlText(crCompanyCode) + "'";

                        // These five blocks fill C_TY, C_NO, C_E, N_CC and TT_ID in that order.
                        // Card data is written only when e4_ind is "1", and every other case
                        // writes NULL.
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCctype.Trim() != "")
                                crSql = crSql + ",'" + fnGuestSqlText(wsCctype.Trim()) + "'";
                            else
                                crSql = crSql + ",NULL";
                        }
                        else
                        {
                            crSql = crSql + ",NULL";
                        }

                        if (e4_ind.Trim() == "1")
                        {
                            // C_NO receives the masked number built earlier, not the raw card
                            // number.
                            if (wsCcnum.Trim() != "")
                                crSql = crSql + ",'" + fnGuestSqlText(wsCcnum.Trim()) + "'";
                            else
                                crSql = crSql + ",NULL";
                        }
                        else
                        {
                            crSql = crSql + ",NULL";
                        }
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcexp.Trim() != "")
                                crSql = crSql + ",'" + fnGuestSqlText(wsCcexp.Trim()) + "'";
                            else
                                crSql = crSql + ",NULL";
                        }
                        else
                        {
                            crSql = crSql + ",NULL";
                        }
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcName.Trim() != "")
                                crSql = crSql + ",'" + fnGuestSqlText(wsCcName.Trim()) + "'";
                            else
                                crSql = crSql + ",NULL";
                        }
                        else
                        {
                            crSql = crSql + ",NULL";
                        }

                        if (e4_ind.Trim() == "1")
                        {
                            // TT_ID receives the encrypted full card number.
                            if (wsCcenc.Trim() != "")
                                crSql = crSql + ",'" + fnGuestSqlText(wsCcenc.Trim()) + "'";
                            else
                                crSql = crSql + ",NULL";
                        }
                        else
                        {
                            crSql = crSql + ",NULL";
                        }


                        // Fills C_BY, C_DT, D1_ID, GRTX_IND, the six O_A work-address columns and
                        // finally R_CNT_ID, matching the tail of the column list.
                        crSql = crSql + ",'" + fnGuestSqlText(CRSUserID) + "'," + gstGmttime + "," + GROUPGUEST + ","
                                                + GrendTaxGuest + ",'" + fnGuestSqlText(wsGWa1) + "','" + fnGuestSqlText(wsGWa2) + "','" + fnGuestSqlText(wsGWa3) + "','"
                                                + fnGuestSqlText(wsGWcity) + "','" + fnGuestSqlText(wsGWzip) + "','" + fnGuestSqlText(wsGWcntr) + "'," + gsCtst;

                        // Closes the VALUES list. The statement runs on the shared transaction
                        // command, so it sees the id and counter changes made above.
                        crSql = crSql + ")";
                        cmdTran.CommandText = crSql;
                        cmdTran.ExecuteNonQuery();
                    }
                    else if (gstFlag == true)
                    {
                        // The matched guest is refreshed with the same name, address and default
                        // rules as the insert path. Only the columns listed below are changed, and
                        // M1_IND is set to 1.
                        if (DefaultNameInd == 1 || DefaultNameInd == 0)
                            vGstNm = (crResGuest[i].gsLastName.ToUpper().Trim() + ", " + crResGuest[i].gsFirstName.ToUpper().Trim());
                        else if (DefaultNameInd == 2)
                            vGstNm = (crResGuest[i].gsFirstName.ToUpper().Trim() + " " + crResGuest[i].gsLastName.ToUpper().Trim());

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
                            wsGzip = crResGuest[i].gsZipHome.Trim();
                        if (crResGuest[i].gsTelRes != null)
                            wsGrtel = crResGuest[i].gsTelRes.Trim();
                        if (crResGuest[i].gsEmail1 != null)
                            wsGeml = crResGuest[i].gsEmail1.Trim();

                        if (crResGuest[i].gsGender != null)
                            wsGgend = crResGuest[i].gsGender.Trim();
                        else
                            wsGgend = "M";

                        if (crResGuest[i].gsDob != DateTime.MinValue)
                            wsDob = "'" + csDate.wFormatDate(crResGuest[i].gsDob, csDate.wDateFormat.Fmt20) + "'";
                        else
                            wsDob = gstNullVal ?? "";

                        // Optional columns are added only when their values are non-empty, so
                        // blank incoming data does not overwrite stored values.
                        crSql = " update  Fo_Guest set M1_IND=1  ,Guest_Nm=LEFT('" + fnGuestSqlText(vGstNm) + "',40), O1_NM=LEFT('" + fnGuestSqlText(wsGfnm) + "',30),P1_NM=LEFT('" + fnGuestSqlText(wsGlnm.Trim()) + "',40)";
                        if (wsProf != "") crSql = crSql + ",O_A4='" + fnGuestSqlText(wsProf) + "'";
                        // The extra check against the NULL token keeps an unset birth date from
                        // clearing a stored DOB.
                        if (wsDob != "" && wsDob != gstNullVal) crSql = crSql + ",DOB=" + wsDob;
                        if (wsDocTy != "") crSql = crSql + ",DOC_TY_ID='" + fnGuestSqlText(wsDocTy) + "'";
                        if (wsDocNo != "") crSql = crSql + ",PASS_NO='" + fnGuestSqlText(wsDocNo) + "'";


                        if (wsGtit != "") crSql = crSql + ",Guest_Title_Id='" + fnGuestSqlText(wsGtit) + "'";
                        // Unlike most optional columns, residence country and country are set to
                        // NULL when no country was resolved.
                        if (wsGNat != "") crSql = crSql + ",CNTRY_RES_ID=" + gsCtit;
                        else crSql = crSql + ",CNTRY_RES_ID=NULL";
                        if (wsGa1 != "") crSql = crSql + ",ADD1=Left('" + fnGuestSqlText(wsGa1) + "',40)";
                        if (wsGa2 != "") crSql = crSql + ",ADD2=Left('" + fnGuestSqlText(wsGa2) + "',40)";
                        if (wsGa3 != "") crSql = crSql + ",ADD3=Left('" + fnGuestSqlText(wsGa3) + "',40)";
                        if (wsGcity != "") crSql = crSql + ",PLACE=LEFT('" + fnGuestSqlText(wsGcity) + "',25)";
                        if (wsGzip != "") crSql = crSql + ",PIN_CD='" + fnGuestSqlText(wsGzip) + "'";
                        if (wsGmob != "") crSql = crSql + ",RES_TEL='" + fnGuestSqlText(wsGmob) + "'";
                        if (wsGeml != "") crSql = crSql + ",EMAIL='" + fnGuestSqlText(wsGeml) + "'";
                        if (wsGcntr != "") crSql = crSql + ",COUNTRY_ID=" + gsCtst + ",R_CNT_ID=" + gsCtst + "";
                        else crSql = crSql + ",COUNTRY_ID=NULL,R_CNT_ID=NULL";
                        if (wsGrtel != "") crSql = crSql + ",MOBILE='" + fnGuestSqlText(wsGrtel) + "'";
                        if (wsGotel != "") crSql = crSql + ",OFF_TEL='" + fnGuestSqlText(wsGotel) + "'";
                        if (wsG_Sal != "") crSql = crSql + ",G_S='" + fnGuestSqlText(wsG_Sal) + "'";

                        // Market segment, guest type, booking ids, status and party id are always
                        // overwritten, even when empty.
                        crSql = crSql + ",Mark_Segment_Id='" + fnGuestSqlText(wsMksgt) + "',Guest_Ty_Id='" + fnGuestSqlText(wsGTy) + "',B1_ID='" + fnGuestSqlText(wsBinst) + "',C1_ID='" + fnGuestSqlText(wsBsrc) + "',GUEST_STATUS='" + fnGuestSqlText(wsGuestSta) + "',Guest_Party_Id='" + fnGuestSqlText(crCompanyCode) + "'";

                        // When e4_ind is not "1", the stored card columns are set to NULL, so a
                        // channel without the flag erases saved card data on update.
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCctype.Trim() != "")
                                crSql = crSql + ",C_TY='" + fnGuestSqlText(wsCctype.Trim()) + "'";
                            else
                                crSql = crSql + ",C_TY = NULL";
                        }
                        else
                        {
                            crSql = crSql + ",C_TY = NULL";
                        }
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcnum.Trim() != "")
                                crSql = crSql + ",C_NO='" + fnGuestSqlText(wsCcnum.Trim()) + "'";
                            else
                                crSql = crSql + ",C_NO = NULL";
                        }
                        else
                        {
                            crSql = crSql + ",C_NO = NULL";
                        }
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcexp.Trim() != "")
                                crSql = crSql + ",C_E='" + fnGuestSqlText(wsCcexp.Trim()) + "'";
                            else
                                crSql = crSql + ",C_E = NULL";
                        }
                        else
                        {
                            crSql = crSql + ",C_E = NULL";
                        }
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcName.Trim() != "")
                                crSql = crSql + ",N_CC='" + fnGuestSqlText(wsCcName.Trim()) + "'";
                            else
                                crSql = crSql + ",N_CC = NULL";
                        }
                        else
                        {
                            crSql = crSql + ",N_CC = NULL";
                        }
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcenc.Trim() != "")
                                crSql = crSql + ",TT_ID='" + fnGuestSqlText(wsCcenc.Trim()) + "'";
                            else
                                crSql = crSql + ",TT_ID = NULL";
                        }
                        else
                        {
                            crSql = crSql + ",TT_ID = NULL";
                        }
                        crSql = crSql + " , UPDATE_BY = '" + fnGuestSqlText(CRSUserID) + "', UPDATE_DT =  " + gstGmttime + ",D1_ID=" + GROUPGUEST + ",GRTX_IND=" + GrendTaxGuest + "";
                        crSql = crSql + ",O_A1 = '" + fnGuestSqlText(wsGWa1) + "',O_A2 = '" + fnGuestSqlText(wsGWa2) + "',O_A3 = '" + fnGuestSqlText(wsGWa3) + "',O_A5 = '" + fnGuestSqlText(wsGWcity) + "',O_A6 = '" + fnGuestSqlText(wsGWzip) + "',O_A7 = '" + fnGuestSqlText(wsGWcntr) + "'";
                        // The update is keyed by company and the matched id in wsPGid.
                        crSql = crSql + " where Company_ID = '" + gstsourceCompanyid + "' And  Guest_Id = " + wsPGid + "";
                        cmdTran.CommandText = crSql;
                        cmdTran.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception Ex)
            {
                // Logging failures are swallowed so that the caller always receives the failure
                // text.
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
            return "";

        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, so "O'B"
        /// becomes "O''B". A null input returns "".
        /// </summary>
        private static string fnGuestSqlText(string gsValue)
        {
            if (gsValue == null)
                return "";
            return gsValue.Replace("'", "''");
        }

    }
}
