/*
 * Writes each guest of a booking into FO_GUEST, matching it against stored guests by name and,
 * where given, phone or e-mail, then updating the matched row or inserting one under a newly
 * numbered guest id. CreateGuest runs the per-guest loop: it resolves the country, picks a lookup
 * query, supplies a default title, then builds an INSERT or UPDATE from class fields it has just
 * filled. AddGuestFieldParams turns those fields into one parameter set used by both writes, and
 * AddGuestSqlParam binds each as VarChar with null sent as "". All statements share one
 * SqlCommand, so its Parameters are cleared and rebound between steps.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using WinTariffPosting;
using ADODB;
using wsInit;

namespace ChannelManagerLib
{
    public partial class clsBookingTC
    {
        /// <summary>
        /// Records every guest in crResGuest in FO_GUEST, either updating a matched guest or
        /// inserting a new one. It returns "" when it finishes, and "Can't create Guest Id" when an
        /// exception is caught or the number from FOTrnSno comes back empty. Every
        /// statement runs on cmdTran, so its connection and any transaction on it are shared across
        /// all the reads and writes.
        /// </summary>
        private string CreateGuest(SqlCommand cmdTran, CommonFunction.GreenwichMeanTime objGlobTime)
        {
            string sqlStr; bool Istrue; string strLoy = "", strGreenTax = "", sComid = "", wsNatID = "WS";
            string strSqlGst; DataTable dtGst = new DataTable(); SqlDataAdapter dagst; string wsGstRtel = "", wsGstEmlID = "";
            int wsC1Ind = 0, wsJ1Ind = 0; string wsGstID; Boolean bCondn = false;
            SqlDataReader dr;
            string strGMt, str;
            int rowCnt = 0, i;
            // CRSUserID is what AddGuestFieldParams binds as @UserId for UPDATE_BY and C_BY, so it
            // must be set before any write below.
            CRSUserID = crUser;
            try
            {
                // Only the first row of MST_INST_CONT is read. When the table is empty, Rows[0]
                // throws and the outer catch returns an error before any guest is written.
                sqlStr = "SELECT ISNULL(C1_IND,0) AS C1_IND, ISNULL(J1_IND,0) AS J1_IND FROM MST_INST_CONT";
                DataTable dtRst = new DataTable();
                cmdTran.CommandText = sqlStr;
                // Load reads the single result set to its end, which frees the shared command for
                // the next statement.
                dr = cmdTran.ExecuteReader(); dtRst.Load(dr);
                // ISNULL turns a missing flag into 0, but a non-numeric value makes
                // Convert.ToInt16 throw, which reaches the outer catch.
                wsC1Ind = Convert.ToInt16(dtRst.Rows[0]["C1_IND"].ToString().Trim());
                wsJ1Ind = Convert.ToInt16(dtRst.Rows[0]["J1_IND"].ToString().Trim());
                
                // Only when both flags are 1 does the company id become "WS"; for example C1_IND=1
                // and J1_IND=0 keeps crCompanyID. sComid then scopes every lookup, id number and
                // write below.
                if (wsC1Ind == 1 && wsJ1Ind == 1)
                    sComid = wsNatID;
                else
                    sComid = crCompanyID;
                
                //Get GMT Value
               
                strGMt = "";
                // str ends up concatenated unquoted into the INSERT and UPDATE text as the
                // UPDATE_DT and C_DT value, so whatever fnGetGMT returns has to be valid SQL
                // there.
                str = objGlobTime.fnGetGMTTime(sComid, crConString, "1");
                str = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.REC_DT_TM, str, ref strGMt); //Added for GMT time calculation
                
                // An empty crResGuest writes nothing and returns "", while a null array throws and
                // returns the error text.
                for (i = 0; i < this.crResGuest.Length; i++)
                {

                    // These values are reset for each guest so that a phone, e-mail, exact-name
                    // flag, mobile or address from the previous guest cannot carry into this guest.
                    bCondn = false; wsGstRtel = ""; wsGstEmlID = ""; wsGmob = "";
                    wsGa1 = wsGa2 = wsGa3 = wsGcity = wsGzip = "";
                    

                    // The trimmed residence phone is the value the lookup queries compare with the
                    // stored MOBILE column.
                    if (this.crResGuest[i].gsTelRes != null)
                        wsGstRtel = (this.crResGuest[i].gsTelRes).Trim();
                    if (this.crResGuest[i].gsEmail1 != null)
                        wsGstEmlID = (this.crResGuest[i].gsEmail1).Trim();

                    // For "WIN" bookings the title is taken from the guest; a null title is
                    // treated as blank.
                    if (crGdsCode == "WIN")
                        this.wsGtit = (this.crResGuest[i].gsTitle ?? "").Trim();
                    else
                        this.wsGtit = "";

                    if ((this.crResGuest[i].gsCountry) != null)
                    {
                        if ((this.crResGuest[i].gsCountry).Trim() != "")
                        {
                            rowCnt = ((this.crResGuest[i].gsCountry).Length);
                            // The untrimmed length chooses the column: "IN" (2) matches ISO_CD2,
                            // "IND" (3) matches ISO_CD3, and any other length, such as "India",
                            // matches COUNTRY_NM.
                            switch (rowCnt)
                            {

                                case 2:
                                    crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD2=@Country";
                                    break;
                                case 3:
                                    crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD3=@Country";
                                    break;
                                default:
                                    crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE COUNTRY_NM=@Country";
                                    break;
                            }
                            cmdTran.CommandText = crSql;
                            cmdTran.Parameters.Clear();
                            AddGuestSqlParam(cmdTran, "@Country", (this.crResGuest[i].gsCountry).Trim());
                            // ExecuteScalar gives null when no country row matches, and
                            // Convert.ToString turns that into "", which later lets the raw
                            // country text be used instead.
                            wsGcntr = Convert.ToString(cmdTran.ExecuteScalar());
                            cmdTran.Parameters.Clear();
                        }
                        else
                            wsGcntr = fnGetCountryID(cmdTran);
                    }
                    else
                        wsGcntr = fnGetCountryID(cmdTran);

                    if ((this.crResGuest[i].gsNation) != null)
                    {
                        if ((this.crResGuest[i].gsNation).Trim() != "")
                            wsGNat = crResGuest[i].gsNation;
                        else
                            wsGNat = wsGcntr;
                    }
                    else
                        wsGNat = wsGcntr;
                    wsGNat = wsGcntr;

                    // Three name cases are covered: blank first name (stored O1_NM empty or null),
                    // both names given, and blank last name (stored P1_NM ''). Each has four
                    // contact variants, so crSql is always set before it runs.
                    if (this.crResGuest[i].gsFirstName.Trim() == "")
                    {
                        if (wsGstRtel != "" && wsGstEmlID != "")
                        {

                            crSql = " SELECT GUEST_ID FROM FO_GUEST WHERE COMPANY_ID= @ComId AND ISNULL(O1_NM,'') =''" +
                                    " AND P1_NM=@LastName AND (MOBILE=@Mobile OR EMAIL=@Email)";
                        }
                        else if (wsGstRtel == "" && wsGstEmlID == "")
                        {
                            // bCondn marks a match by name alone. Such a match is never reused, so
                            // guests with no phone and no e-mail always get a new row; two
                            // contact-less bookings for the same name give two guests.
                            bCondn = true;
                            crSql = " SELECT GUEST_ID FROM FO_GUEST WHERE COMPANY_ID =@ComId AND ISNULL(O1_NM,'') =''" +
                                    " AND P1_NM=@LastName";
                        }
                        else if (wsGstRtel == "" && wsGstEmlID != "")
                        {
                            crSql = " SELECT GUEST_ID FROM FO_GUEST WHERE COMPANY_ID = @ComId AND ISNULL(O1_NM,'') =''" +
                                    " AND P1_NM=@LastName AND EMAIL=@Email";
                        }
                        else if (wsGstRtel != "" && wsGstEmlID == "")
                        {
                            crSql = " SELECT GUEST_ID FROM FO_GUEST WHERE COMPANY_ID = @ComId AND ISNULL(O1_NM,'') =''" +
                                    " AND P1_NM=@LastName AND MOBILE=@Mobile";
                        }
                    }
                    else if (this.crResGuest[i].gsFirstName.Trim() != "" && this.crResGuest[i].gsLastName.Trim() != "")
                    {
                        if (wsGstRtel != "" && wsGstEmlID != "")
                        {
                            crSql = " SELECT GUEST_ID FROM FO_GUEST WHERE COMPANY_ID = @ComId AND O1_NM =@FirstName" +
                                    " AND P1_NM=@LastName AND (MOBILE=@Mobile OR EMAIL=@Email)";
                        }
                        else if (wsGstRtel == "" && wsGstEmlID == "")
                        {
                            bCondn = true;
                            crSql = " SELECT GUEST_ID FROM FO_GUEST WHERE COMPANY_ID = @ComId AND O1_NM =@FirstName" +
                                    " AND P1_NM=@LastName";
                        }
                        else if (wsGstRtel == "" && wsGstEmlID != "")
                        {
                            crSql = " SELECT GUEST_ID FROM FO_GUEST WHERE COMPANY_ID = @ComId AND O1_NM =@FirstName" +
                                    " AND P1_NM=@LastName AND EMAIL=@Email";
                        }
                        else if (wsGstRtel != "" && wsGstEmlID == "")
                        {
                            crSql = " SELECT GUEST_ID FROM FO_GUEST WHERE COMPANY_ID = @ComId AND O1_NM =@FirstName" +
                                    " AND P1_NM=@LastName AND MOBILE=@Mobile";
                        }
                    }
                    else if (this.crResGuest[i].gsLastName.Trim() == "" && this.crResGuest[i].gsFirstName.Trim() != "")
                    {
                        if (wsGstRtel != "" && wsGstEmlID != "")
                        {
                            crSql = " SELECT GUEST_ID FROM FO_GUEST WHERE COMPANY_ID  = @ComId AND O1_NM =@FirstName" +
                                    " AND P1_NM='' AND (MOBILE=@Mobile OR EMAIL=@Email)";
                        }
                        else if (wsGstRtel == "" && wsGstEmlID == "")
                        {
                            bCondn = true;
                            crSql = " SELECT GUEST_ID FROM FO_GUEST WHERE  COMPANY_ID  = @ComId AND O1_NM=@FirstName" +
                                    "  AND P1_NM=''";
                        }
                        else if (wsGstRtel == "" && wsGstEmlID != "")
                        {
                            crSql = " SELECT GUEST_ID FROM FO_GUEST WHERE  COMPANY_ID  = @ComId AND O1_NM=@FirstName" +
                                    " AND P1_NM='' AND EMAIL=@Email";
                        }
                        else if (wsGstRtel != "" && wsGstEmlID == "")
                        {
                            crSql = " SELECT GUEST_ID FROM FO_GUEST  WHERE  COMPANY_ID  = @ComId AND O1_NM=@FirstName" +
                                    "  AND P1_NM='' AND MOBILE=@Mobile";
                        }
                    }

                    // Every lookup variant draws from the same five parameters, so all five are
                    // bound whatever the chosen text references.
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    AddGuestSqlParam(cmdTran, "@ComId", sComid);
                    AddGuestSqlParam(cmdTran, "@FirstName", (this.crResGuest[i].gsFirstName ?? "").Trim());
                    AddGuestSqlParam(cmdTran, "@LastName", (this.crResGuest[i].gsLastName ?? "").Trim());
                    AddGuestSqlParam(cmdTran, "@Mobile", wsGstRtel);
                    AddGuestSqlParam(cmdTran, "@Email", wsGstEmlID);
                    dr = cmdTran.ExecuteReader();
                    // dtGst is shared across guests; clearing its rows keeps a previous guest's
                    // match from being read as this guest's.
                    dtGst.Clear();
                    dtGst.Load(dr);
                    string sTitle; sTitle = "";
                    if (wsGtit == "")
                    {
                        // The title lookups reuse @ComId bound for the guest lookup above.
                        // Clearing parameters before this point would leave @ComId undeclared and
                        // the query would fail.
                        try
                        {

                            crSql = "SELECT GUEST_INFORM_ID FROM FO_GUEST_INFORM WHERE COMPANY_ID=@ComId AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_NM  =' '";
                            cmdTran.CommandText = crSql;
                            sTitle = Convert.ToString(cmdTran.ExecuteScalar()).Trim();


                        }
                        catch (Exception ex)
                        {
                        }
                        finally
                        {
                            // Runs in finally, so the "Mr." entry is tried even when the first
                            // lookup threw. If neither entry exists, sTitle stays "" and no title
                            // is set.
                            if (sTitle == "")
                            {
                                crSql = "SELECT GUEST_INFORM_ID FROM FO_GUEST_INFORM WHERE COMPANY_ID=@ComId AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_NM  = RTRIM('Mr.')";
                                cmdTran.CommandText = crSql;
                                sTitle = Convert.ToString(cmdTran.ExecuteScalar()).Trim();
                            }
                        }
                        wsGtit = sTitle.ToString();
                    }
                    // Title lookups are done, so the guest-lookup parameters are dropped before
                    // the write path binds its own.
                    cmdTran.Parameters.Clear();

                    // strLoy is spliced into the SQL text as either a parameter name or the
                    // literal NULL. A null wsLoyalty passes this test, and AddGuestSqlParam then
                    // binds it as "".
                    if (wsLoyalty != "")
                        strLoy = "@Loyalty";
                    else
                        strLoy = "NULL";

                    if (wsGreenTax != "")
                        strGreenTax = "@GreenTax";
                    else
                        strGreenTax = "NULL";

                    Istrue = false;
                    // If several stored guests match, the first row returned is used; the lookup
                    // has no ORDER BY.
                    if (dtGst.Rows.Count > 0 && !bCondn)
                    {
                        wsGstID = dtGst.Rows[0]["GUEST_ID"].ToString();
                        wsPGid = Convert.ToInt64(wsGstID);
                        Istrue = true;
                    }


                    if (!Istrue)
                    {
                        // The next guest number comes from FOTrnSno for type "G". The check below
                        // handles a number that is already taken in FO_GUEST for this company.
                        wsGstID = clsBookingDEDGE.FOTrnSno("G", cmdTran, sComid).ToString();
                        wsPGid = Convert.ToInt64(wsGstID);
                        if (wsGstID == "")
                        {
                            return "Can't create Guest Id";
                        }
                        cmdTran.Parameters.Clear();
                        AddGuestSqlParam(cmdTran, "@ComId", sComid);
                        strSqlGst = " Select Guest_Id from FO_Guest Where Company_Id = @ComId And  Guest_Id = '" + wsGstID.Trim() + "' ";
                        cmdTran.CommandText = strSqlGst;
                        // The adapter uses cmdTran as its select command, so it runs on the same
                        // connection with only @ComId bound.
                        dagst = new SqlDataAdapter(cmdTran); DataSet dsGst = new DataSet(); dagst.Fill(dsGst);
                        if (dsGst.Tables[0].Rows.Count == 0)
                            Istrue = true;
                        else
                            Istrue = false;//Update
                        // Istrue now means "the number is free". The update branch below is an
                        // else-if of the same test, so reassigning Istrue here cannot send this
                        // guest there as well.
                        if (!Istrue)
                        {
                            //create new guest id
                            strSqlGst = "SELECT MAX(GUEST_ID)+1 AS MAXGSTID FROM FO_GUEST WHERE COMPANY_ID =@ComId";
                            cmdTran.CommandText = strSqlGst;
                            wsGstID = Convert.ToString(cmdTran.ExecuteScalar());
                            wsPGid = Convert.ToInt64(wsGstID);
                            // Either way the chosen id is stored back as TRN_Sno for type G, using
                            // @ComId still bound from the existence check.
                            sqlStr = " Update FO_Trn_Type Set  TRN_Sno = " + wsGstID.Trim() + " Where  Company_ID = @ComId And Upper(Trn_Ty_ID) = 'G' ";
                            cmdTran.CommandText = sqlStr;
                            cmdTran.ExecuteNonQuery();
                        }
                        else
                        {
                            sqlStr = " Update FO_Trn_Type Set  TRN_Sno = " + wsGstID.Trim() + " Where  Company_ID = @ComId And Upper(Trn_Ty_ID) = 'G' ";
                            cmdTran.CommandText = sqlStr;
                            cmdTran.ExecuteNonQuery();
                        }

                        // sLanguage is bound as @Lang, and only the INSERT uses it.
                        sqlStr = " Select DEFAULT_LANG_ID From Mst_Inst_Cont"; cmdTran.CommandText = sqlStr; sLanguage = Convert.ToString(cmdTran.ExecuteScalar());
                        // eLastFirst or eDefault gives "SMITH, JOHN", and eFirstLast gives "JOHN
                        // SMITH". Any other setting leaves vGstNm as it was. LEFT cuts the result
                        // to 40 characters in SQL.
                        if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                            vGstNm = ((this.crResGuest[i].gsLastName).ToUpper().Trim() + ", " + (this.crResGuest[i].gsFirstName).ToUpper().Trim());
                        else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                            vGstNm = ((this.crResGuest[i].gsFirstName).ToUpper().Trim() + " " + (this.crResGuest[i].gsLastName).ToUpper().Trim());

                        wsGfnm = (this.crResGuest[i].gsFirstName).Trim();
                        wsGlnm = (this.crResGuest[i].gsLastName).Trim();

                        // Fields are overwritten only when the booking provides them. A null value
                        // keeps whatever the class field already holds.
                        if ((this.crResGuest[i].gsAdd1Home) != null) wsGa1 = (this.crResGuest[i].gsAdd1Home).Trim();
                        if ((this.crResGuest[i].gsAdd2Home) != null) wsGa2 = (this.crResGuest[i].gsAdd2Home).Trim();
                        if ((this.crResGuest[i].gsAdd3Home) != null) wsGa3 = (this.crResGuest[i].gsAdd3Home).Trim();
                        if ((this.crResGuest[i].gsCityHome) != null) wsGcity = (this.crResGuest[i].gsCityHome).Trim();
                        if ((this.crResGuest[i].gsZipHome) != null) wsGzip = (this.crResGuest[i].gsZipHome).Trim();
                        // When no COUNTRY_ID was resolved, the raw trimmed country text is stored,
                        // and Left(@Country,4) cuts "India" to "Indi".
                        if (wsGcntr == "")
                        {
                            if ((this.crResGuest[i].gsCountry) != null)
                                wsGcntr = (this.crResGuest[i].gsCountry).Trim();
                        }

                        if ((this.crResGuest[i].gsTelRes) != null) wsGrtel = (this.crResGuest[i].gsTelRes).Trim();
                        if ((this.crResGuest[i].gsEmail1) != null) wsGeml = (this.crResGuest[i].gsEmail1).Trim();
                        // A missing gender is stored as "M".
                        if ((this.crResGuest[i].gsGender) != null) wsGgend = (this.crResGuest[i].gsGender).Trim();
                        else wsGgend = "M";

                        // wsGmob is reset for every guest, so here the mobile is filled from the
                        // residence phone.
                        if (wsGmob == "" && wsGrtel != null) wsGmob = wsGrtel;

                        // DateTime.MinValue means no birth date. Otherwise the date is spliced as
                        // a quoted dd/mm/yyyy literal, and the server's date settings decide how
                        // it is read.
                        if (this.crResGuest[i].gsDob != DateTime.MinValue)
                            wsDob = @"'" + csDate.wFormatDate((this.crResGuest[i].gsDob), csDate.wDateFormat.DD_MM_YYYY_SLASH) + @"'";
                        else wsDob = "NULL";

                        // Values are appended in the same order as the 46 columns listed, so any
                        // added column needs its value at the matching position further down. The
                        // guest id and str are spliced as text, and M1_IND is always 1.
                        sqlStr = " Insert into Fo_Guest(Company_Id,Guest_Id,Guest_Title_Id,Guest_Nm,O1_Nm,P1_Nm,ADD1,ADD2,ADD3," +
                            " Place,PIN_CD,COUNTRY_ID,RES_TEL,EMAIL,Lang_Id,Mark_Segment_Id,Guest_Ty_Id,Gend_Id,CNTRY_RES_ID," +
                            "Update_By, Update_Dt,M1_IND,DOB,DOC_TY_ID,PASS_NO,O_A4,Mobile,Off_Tel,G_S,B1_ID,C1_ID,GUEST_STATUS,GUEST_PARTY_ID," +
                            " C_TY,C_NO,C_E,C_BY, C_DT,D1_ID,GRTX_IND,O_A1,O_A2,O_A3,O_A5,O_A6,O_A7)" +
                            " values(@ComId," + wsGstID.Trim() + ",@Title, LEFT(@GuestNm,40),Left(@FirstName,30),Left(@LastName,40),Left(@Add1,40),Left(@Add2,40),Left(@Add3,40)," +
                            "Left(@City,25),Left(@Zip,10),Left(@Country,4),Left(@ResTel,40),Left(@Email,200),@Lang,@MarkSeg,@GuestTy,@Gender,Left(@Nation,4),Left(@UserId,6)," + str + ",1," + wsDob;

                        sqlStr = sqlStr + ",@DocTy,@DocNo,@Prof,@Mobile,@OffTel,@Sal,@Binst,@Bsrc,@GuestSta,@PartyId";

                        // Card type, number and expiry reference a parameter only when e4_ind is
                        // "1" and that value is non-blank; otherwise the column gets NULL.
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCctype.Trim() != "")
                                sqlStr = sqlStr + ",@CcType";
                            else
                                sqlStr = sqlStr + ",NULL";
                        }
                        else
                            sqlStr = sqlStr + ",NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcnum.Trim() != "")
                                sqlStr = sqlStr + ",@CcNum";
                            else
                                sqlStr = sqlStr + ",NULL";
                        }
                        else
                            sqlStr = sqlStr + ",NULL";


                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcexp.Trim() != "")
                                sqlStr = sqlStr + ",@CcExp";
                            else
                                sqlStr = sqlStr + ",NULL";
                        }
                        else
                            sqlStr = sqlStr + ",NULL";

                        // These fill C_BY, C_DT, D1_ID and GRTX_IND in that order.
                        sqlStr = sqlStr + ",@UserId," + str + "," + strLoy + "," + strGreenTax + "";


                        // The wsGW* values go into O_A1, O_A2, O_A3, O_A5, O_A6 and O_A7. O_A4 was
                        // already filled from @Prof.
                        sqlStr = sqlStr + ",@WAdd1,@WAdd2,@WAdd3,@WCity,@WZip,@WCountry";

                        sqlStr += ")";
                        cmdTran.CommandText = sqlStr;
                        // AddGuestFieldParams clears first and binds all parameters, including
                        // those the text replaced with NULL, which SQL Server accepts unused.
                        AddGuestFieldParams(cmdTran, sComid);
                        cmdTran.ExecuteNonQuery();
                        cmdTran.Parameters.Clear();
                    }
                    else if (Istrue)
                    {
                        // The update path reuses the id of the matched guest in wsPGid and
                        // refreshes the same class fields as the insert path.
                        if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                            vGstNm = ((this.crResGuest[i].gsLastName).ToUpper().Trim() + ", " + (this.crResGuest[i].gsFirstName).ToUpper().Trim());
                        else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                            vGstNm = ((this.crResGuest[i].gsFirstName).ToUpper().Trim() + " " + (this.crResGuest[i].gsLastName).ToUpper().Trim());

                        wsGfnm = (this.crResGuest[i].gsFirstName).Trim();
                        wsGlnm = (this.crResGuest[i].gsLastName).Trim();

                        if ((this.crResGuest[i].gsAdd1Home) != null) wsGa1 = (this.crResGuest[i].gsAdd1Home).Trim();
                        if ((this.crResGuest[i].gsAdd2Home) != null) wsGa2 = (this.crResGuest[i].gsAdd2Home).Trim();
                        if ((this.crResGuest[i].gsAdd3Home) != null) wsGa3 = (this.crResGuest[i].gsAdd3Home).Trim();
                        if ((this.crResGuest[i].gsCityHome) != null) wsGcity = (this.crResGuest[i].gsCityHome).Trim();
                        if ((this.crResGuest[i].gsZipHome) != null) wsGzip = (this.crResGuest[i].gsZipHome).Trim();
                        if (wsGcntr == "")
                        {
                            if ((this.crResGuest[i].gsCountry) != null)
                                wsGcntr = (this.crResGuest[i].gsCountry).Trim();
                        }
                        if ((this.crResGuest[i].gsTelRes) != null) wsGrtel = (this.crResGuest[i].gsTelRes).Trim();
                        if ((this.crResGuest[i].gsEmail1) != null) wsGeml = (this.crResGuest[i].gsEmail1).Trim();
                        if ((this.crResGuest[i].gsGender) != null) wsGgend = (this.crResGuest[i].gsGender).Trim();
                        else wsGgend = "M";

                        if (this.crResGuest[i].gsDob != DateTime.MinValue)
                            wsDob = @"'" + csDate.wFormatDate((this.crResGuest[i].gsDob), csDate.wDateFormat.DD_MM_YYYY_SLASH) + @"'";
                        else wsDob = "NULL";
                        if (wsGmob == "" && wsGrtel != null) wsGmob = wsGrtel;

                        // Optional fields are set only when they are non-empty, so blank booking
                        // data does not wipe stored values. wsDob is either a quoted date or
                        // "NULL", and DOB is set only for a quoted date.
                        sqlStr = " update  Fo_Guest set M1_IND=1  ,Guest_Nm=LEFT(@GuestNm,40), O1_NM=LEFT(@FirstName,30),P1_NM=LEFT(@LastName,40)";
                        if (wsProf != "") sqlStr = sqlStr + ",O_A4=@Prof";
                        if (wsDob != "NULL") sqlStr = sqlStr + ",DOB=" + wsDob;
                        if (wsDocTy != "") sqlStr = sqlStr + ",DOC_TY_ID=@DocTy";
                        if (wsDocNo != "") sqlStr = sqlStr + ",PASS_NO=@DocNo";
                        if (wsGtit != "") sqlStr = sqlStr + ",Guest_Title_Id=@Title";
                        if (wsGNat != "") sqlStr = sqlStr + ",CNTRY_RES_ID=@Nation";
                        if (wsGa1 != "") sqlStr = sqlStr + ",ADD1=Left(@Add1,40)";
                        if (wsGa2 != "") sqlStr = sqlStr + ",ADD2=Left(@Add2,40)";
                        if (wsGa3 != "") sqlStr = sqlStr + ",ADD3=Left(@Add3,40)";
                        if (wsGcity != "") sqlStr = sqlStr + ",PLACE=LEFT(@City,25)";
                        if (wsGzip != "") sqlStr = sqlStr + ",PIN_CD=@Zip";
                        if (wsGrtel != "") sqlStr = sqlStr + ",RES_TEL=@ResTel";
                        if (wsGeml != "") sqlStr = sqlStr + ",EMAIL=@Email";
                        if (wsGcntr != "") sqlStr = sqlStr + ",COUNTRY_ID=Left(@Country,4)";
                        if (wsGmob != "") sqlStr = sqlStr + ",MOBILE=@Mobile";
                        if (wsGotel != "") sqlStr = sqlStr + ",OFF_TEL=@OffTel";
                        if (wsG_Sal != "") sqlStr = sqlStr + ",G_S=@Sal";
                        // Unlike the optional columns above, these are always written, even with
                        // blank values.
                        sqlStr = sqlStr + ",Mark_Segment_Id=@MarkSeg,Guest_Ty_Id=@GuestTy,B1_ID=@Binst,C1_ID=@Bsrc,GUEST_STATUS=@GuestSta,Guest_Party_Id=@PartyId";

                        // Card columns are always assigned on update, so a blank value or an
                        // e4_ind other than "1" sets the stored value to NULL.
                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCctype.Trim() != "")
                                sqlStr = sqlStr + ",C_TY=@CcType";
                            else
                                sqlStr = sqlStr + ",C_TY = NULL";
                        }
                        else
                            sqlStr = sqlStr + ",C_TY = NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcnum.Trim() != "")
                                sqlStr = sqlStr + ",C_NO=@CcNum";
                            else
                                sqlStr = sqlStr + ",C_NO = NULL";
                        }
                        else
                            sqlStr = sqlStr + ",C_NO = NULL";

                        if (e4_ind.Trim() == "1")
                        {
                            if (wsCcexp.Trim() != "")
                                sqlStr = sqlStr + ",C_E=@CcExp";
                            else
                                sqlStr = sqlStr + ",C_E = NULL";
                        }
                        else
                            sqlStr = sqlStr + ",C_E = NULL";

                        // D1_ID and GRTX_IND become NULL whenever wsLoyalty or wsGreenTax is "".
                        sqlStr = sqlStr + " , UPDATE_BY = @UserId, UPDATE_DT =  " + str + ",D1_ID=" + strLoy + ",GRTX_IND=" + strGreenTax + "";

                        // The O_A address columns are overwritten with the wsGW* values even when
                        // they are blank.
                        sqlStr = sqlStr + ",O_A1 = @WAdd1,O_A2 = @WAdd2,O_A3 = @WAdd3,O_A5 = @WCity,O_A6 = @WZip,O_A7 = @WCountry";

                        // wsPGid is a long, so splicing it into the text yields a plain number.
                        sqlStr = sqlStr + " where Company_ID = @ComId And  Guest_Id = " + wsPGid + "";
                        cmdTran.CommandText = sqlStr;
                        AddGuestFieldParams(cmdTran, sComid);
                        cmdTran.ExecuteNonQuery();
                        cmdTran.Parameters.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure for any guest returns this message. Rows already written for earlier
                // guests stay on cmdTran's connection, and undoing them is up to whoever owns any
                // transaction there.
                return "Can't create Guest Id";
            }

            // An empty string tells the caller every guest was written.
            return "";
        }

        /// <summary>
        /// Binds a VarChar parameter with its size taken from the value; null becomes "", so these
        /// parameters never carry DBNull.
        /// </summary>
        private static void AddGuestSqlParam(SqlCommand cmd, string name, string value)
        {
            cmd.Parameters.Add(name, SqlDbType.VarChar).Value = value ?? "";
        }

        private void AddGuestFieldParams(SqlCommand cmd, string sComid)
        {
            cmd.Parameters.Clear();
            AddGuestSqlParam(cmd, "@ComId", sComid);
            AddGuestSqlParam(cmd, "@Title", wsGtit);
            AddGuestSqlParam(cmd, "@GuestNm", vGstNm);
            AddGuestSqlParam(cmd, "@FirstName", wsGfnm);
            AddGuestSqlParam(cmd, "@LastName", wsGlnm);
            AddGuestSqlParam(cmd, "@Add1", wsGa1);
            AddGuestSqlParam(cmd, "@Add2", wsGa2);
            AddGuestSqlParam(cmd, "@Add3", wsGa3);
            AddGuestSqlParam(cmd, "@City", wsGcity);
            AddGuestSqlParam(cmd, "@Zip", wsGzip);
            AddGuestSqlParam(cmd, "@Country", wsGcntr);
            AddGuestSqlParam(cmd, "@ResTel", wsGrtel);
            AddGuestSqlParam(cmd, "@Email", wsGeml);
            AddGuestSqlParam(cmd, "@Lang", sLanguage);
            AddGuestSqlParam(cmd, "@MarkSeg", wsMksgt);
            AddGuestSqlParam(cmd, "@GuestTy", wsGTy);
            AddGuestSqlParam(cmd, "@Gender", wsGgend);
            AddGuestSqlParam(cmd, "@Nation", wsGNat);
            AddGuestSqlParam(cmd, "@UserId", CRSUserID);
            AddGuestSqlParam(cmd, "@DocTy", wsDocTy);
            AddGuestSqlParam(cmd, "@DocNo", wsDocNo);
            AddGuestSqlParam(cmd, "@Prof", wsProf);
            AddGuestSqlParam(cmd, "@Mobile", wsGmob);
            AddGuestSqlParam(cmd, "@OffTel", wsGotel);
            AddGuestSqlParam(cmd, "@Sal", wsG_Sal);
            AddGuestSqlParam(cmd, "@Binst", wsBinst);
            AddGuestSqlParam(cmd, "@Bsrc", wsBsrc);
            AddGuestSqlParam(cmd, "@GuestSta", wsGuestSta);
            AddGuestSqlParam(cmd, "@PartyId", crCompanyCode);
            // Card values are trimmed the same way as the blank checks that decided whether the
            // SQL references them.
            AddGuestSqlParam(cmd, "@CcType", wsCctype == null ? "" : wsCctype.Trim());
            AddGuestSqlParam(cmd, "@CcNum", wsCcnum == null ? "" : wsCcnum.Trim());
            AddGuestSqlParam(cmd, "@CcExp", wsCcexp == null ? "" : wsCcexp.Trim());
            AddGuestSqlParam(cmd, "@Loyalty", wsLoyalty);
            AddGuestSqlParam(cmd, "@GreenTax", wsGreenTax);
            AddGuestSqlParam(cmd, "@WAdd1", wsGWa1);
            AddGuestSqlParam(cmd, "@WAdd2", wsGWa2);
            AddGuestSqlParam(cmd, "@WAdd3", wsGWa3);
            AddGuestSqlParam(cmd, "@WCity", wsGWcity);
            AddGuestSqlParam(cmd, "@WZip", wsGWzip);
            AddGuestSqlParam(cmd, "@WCountry", wsGWcntr);
        }
    }
}
