/*
 * Posts the room tariff, meal-plan and special charges for one account date across a company's
 * occupied rooms, and reports the result as an XML document or as JSON. fnSaveTariffAll drives the
 * run. It sets up the connection objects and the time offset, checks whether the user may post
 * yet, and loads the company flags. Then, inside one transaction on sqlconn, scmd and sqlTrans, it
 * removes each room's unbilled charges for the date and posts them again through clsCreateTariff,
 * clsCreatePlanPost and clsPackagePosting. After the commit it can run fnPostSpAmChrg, which opens
 * its own transaction and posts complimentary item charges through fnCreateSpAmnities, and it then
 * lists rooms whose posted tariff is zero or negative. objCon and glbalTm are assigned only inside
 * fnSaveTariffAll, so the helpers that read them rely on that call having run first on the same
 * instance.
 */
using System;using System.Data;using System.Data.SqlClient;using System.Xml;using System.IO;
using System.Text.RegularExpressions;using System.Collections;
using WinTariffPosting;using wsInit;using Newtonsoft.Json;using System.Linq;


namespace CommonFunction{
    /// <summary>
    /// Keeps per-run state in instance fields: the response document, connection, command,
    /// transaction and time offset. Each call to fnSaveTariffAll clears and rebuilds that state, so
    /// an instance handles one posting at a time.
    /// </summary>
    public class clsTariffPosting{
        /// <summary>
        /// Created per run from the connection string. Used only to format the zero or negative
        /// tariff amounts in the report, with the base currency and its decimal limit.
        /// </summary>
        clsFormat objFmt; 
        
        /// <summary>
        /// eSingleH is the parent that result values are appended to: first RETMSG, later each
        /// ZEROTRFPOSTING row element. eSingleV is a scratch element, recreated for every child
        /// value.
        /// </summary>
        XmlElement eSingleH =null;XmlElement eSingleV =null;

        /// <summary>
        /// Created in fnSaveTariffAll from the connection string. Serves the lookups that do not go
        /// through scmd and sqlTrans: user rights, company flags, the time checks and the
        /// zero-tariff report.
        /// </summary>
        private ChannelManagerLib.DAL.DBCon objCon;
        /// <summary>
        /// Used by prcCalcPayMasterChrAmt only when that method is called with IsTrn set to
        /// something other than "N".
        /// </summary>
        private ChannelManagerLib.DAL.DBConTrn objTrn;

        #region "Functions"

        /// <summary>
        /// Posts tariff, plan and special charges for account date AccDt, which is expected as
        /// yyyy-MM-dd with the day in the first two characters of the third part. With Spec "1",
        /// Type "C" or "G" limits posting to the party or group given in TypeId. hashFlag 0 returns
        /// the XML response; any other value returns a JSON object with the same keys. Every return
        /// carries RETTRFALL, while NOTRFPOSTED and NOPLANPOSTED count the rooms whose tariff or
        /// plan was created.
        /// </summary>
        public string fnSaveTariffAll(string AccDt, string Spec, string Type, string TypeId, string UserID, string CompId
            , string ConString , int hashFlag = 0)
            {
                // Result keys for the JSON form. JsonConvert serializes them as one object whose
                // property names are the keys.
                Hashtable   hst = new Hashtable();

                try {
                // Everything below runs inside this try. Any exception, such as a malformed AccDt
                // or a non-numeric flag column, ends in the catch and produces the zero-count
                // failure response.
                objFmt = new clsFormat(ConString ); 
                objCon = new ChannelManagerLib.DAL.DBCon(ConString);
                
                // objCmn carries the user, company and connection string, and the catch blocks
                // also use it to write the error log.
                objCmn.USERID = UserID;   
                objCmn.COMPANYID = CompId;   
                objCmn.CONSTRING = ConString;

                // sqlconn is created here but opened only just before the posting transaction.
                // fnPostSpAmChrg reopens the same object after the main run has closed it.
                sqlconn = new SqlConnection(ConString);
                 
                // This separate connection is opened and then disposed at once. An unreachable
                // server or a bad connection string therefore throws here, before any posting
                // work, and lands in the catch.
                SqlConnection conn = new SqlConnection(ConString);
                SqlCommand comm = new SqlCommand();
                if( conn!= null && comm!= null ){
                    if(conn.State== ConnectionState.Closed) {
                        conn.Open(); 
                     } 
                } 
                 
                conn.Dispose();
                    // glbalTm holds the company's time offset. Every later query that needs the
                    // current time passes it to SWITCHOFFSET, or falls back to GETDATE() on the
                    // server when it is empty.
                    glbalTm = clsGMT.fnGetGMTTime ( CompId.Trim() , ConString , "1" );

                    // The strings returned here are SQL expressions. The SELECTs below have the
                    // database evaluate them into the current date-time and date.
                    GMTCurDtTm = clsGMT.fnGetGMT(GreenwichMeanTime.wGMT.wMMDDYYYYHHMMSS, glbalTm.Trim(), ref Error);
                    GMTCurDt = clsGMT.fnGetGMT(GreenwichMeanTime.wGMT.wMMDDYYYY, glbalTm.Trim(), ref Error);

                    // Each SELECT replaces the expression with its evaluated value, so GMTCurDtTm
                    // and GMTCurDt end up holding plain date strings.
                    string ssql = "SELECT " + GMTCurDtTm;
                    GMTCurDtTm = objCon.Getstringvalue(ssql);
                    ssql = "SELECT " + GMTCurDt;
                    GMTCurDt = objCon.Getstringvalue(ssql);

                DataTable Dt = new DataTable();
                // Reported as NOTRFPOSTED and NOPLANPOSTED, but only when the whole batch commits.
                // Every failure path reports 0 instead.
                int NoTariffPosted = 0;int NoPlanPosted = 0;


                long NoOfRns = 0;long RNo;string s_Ac_Dt ; 
                // Set when the user, or the user named in its M_IND, has F1_Ind "1" on the
                // FOMNUCASPTA row of the FO module. It moves the earliest posting time from 21:30
                // to 12:00.
                bool EntityKeyData = false;
                int K_Ind = 0;
                int j;

                 
                string Strsql = "";
                string str="";
                string[] DateParts;
                string M_IND = "";
                int CHSTAXAPPL=0;int SERVTAXAPPL =0; int CHSTAXAPPLSAMT=0;int CHSTAXAPPLPMT=0;int CHSTAXAPPLPKG=0;int UPGRADEAPPL=0;int PLANAPPL=0;
                DataTable Dt1;
                string ArrDate = ""; string Room_CY_Id = ""; double Conv_Rate = 0; double TarT = 0; double TarF = 0;

                // Sxdoc is an instance field, so RemoveAll discards any response left from an
                // earlier call. Once the document is empty, ChildNodes[0] is null, and
                // InsertBefore then simply appends the declaration as the first node.
                Sxdoc.RemoveAll();
                Sxdoc.InsertBefore(Sxdoc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8' standalone = 'yes'"), Sxdoc.ChildNodes[0]);
                // Response shape: WINHMS with MESSAGETYPE=RESPONSE, then HEAD, then RETMSG. Each
                // return path adds ERRMSG, NOTRFPOSTED, NOPLANPOSTED and RETTRFALL as children of
                // RETMSG.
                SxFoGst = Sxdoc.CreateElement("WINHMS");
                SxFoGst.SetAttribute("MESSAGETYPE", "RESPONSE");
                Sxdoc.AppendChild(SxFoGst);
                eWinHms = Sxdoc.CreateElement("HEAD");
                SxFoGst.AppendChild(eWinHms);
                eSingleH = Sxdoc.CreateElement("RETMSG");
                eWinHms.AppendChild(eSingleH);

                // Reorders AccDt into MM/dd/yyyy for the posting classes. A value shaped
                // yyyy-MM-ddTHH:mm:ss splits on '-' into three parts, and the first two characters
                // of the third part are the day. The SQL below still uses AccDt itself.
                DateParts = AccDt.Split('-');
                s_Ac_Dt = DateParts[1] + "/" + DateParts[2].Substring(0, 2) + "/" + DateParts[0];
                    
                        // M_IND names a second user whose menu rights also count in the check
                        // below. Quotes in UserID are doubled so the value stays inside the SQL
                        // literal.
                        str = "select m_ind from mst_user where company_id='" + CompId.Trim() + "' and user_id='" + UserID.Replace("'", "''") + "'";
                        Dt =objCon.GetDatatable(str);
                    // If the user row is missing, M_IND stays empty and only UserID's own menu row
                    // is effectively checked.
                    if (Dt!=null  && Dt.Rows.Count>0 ){
                        if(Dt.Rows[0]["m_ind"].ToString().Trim()!="") M_IND = Dt.Rows[0]["m_ind"].ToString().Trim();
                    }
                        // Reads F1_Ind from the FO module's FOMNUCASPTA menu rows for either user
                        // id. A row with "1" for either id sets EntityKeyData.
                        Strsql = "Select F1_Ind From PRG_Menu_User Where Upper(Module_Id) = 'FO' And  Upper(Program_Link_Id) = 'FOMNUCASPTA' And ( Upper(User_Id) = '" + UserID.Replace("'", "''") + "' or upper(user_id) ='"+M_IND.Replace("'", "''")+"')";
                        Dt = objCon.GetDatatable(Strsql);
                    if (Dt!=null  && Dt.Rows.Count>0)
                    {
                         
                        if (Dt.Rows[0]["F1_Ind"].ToString().Trim() == "1")  EntityKeyData = true;

                        // The first row was checked above. This loop covers the remaining rows and
                        // stops at the first "1".
                        if (Dt.Rows.Count > 1 && !EntityKeyData)
                        {
                            for (int i = 0; i < Dt.Rows.Count; i++)
                            {
                                if ((Dt.Rows[i]["F1_Ind"].ToString().Trim() == "1")) { EntityKeyData = true; break; }
                            }
                        }
                    }

                    // The time gate below applies only when the open account date equals today's
                    // date. On any other day, posting goes ahead at any hour.
                    double Diffminutes2 = 0;

               
                
                if (!EntityKeyData){

                    // Account_Dt and GetCurDtOnly("D") both return dd/MM/yyyy strings, so this is
                    // a plain string match between the open account date and today in the
                    // company's offset.
                    if (Account_Dt(CompId) == GetCurDtOnly("D" , CompId)){
                        // Seconds from 21:30:00 on the account date to now. A negative result
                        // means it is still before 21:30; at 20:30, for example, the value is
                        // -3600.
                        Strsql = "SELECT DATEDIFF(\"s\",'" + csDate.wFormatDate(Account_Dt(CompId), csDate.wDateFormat.wMMDDYYY).Trim() + " 21:30:00','" + GetCurDt() + "') AS DIFFDATE";
                        DataTable tblDiffHours1 = objCon.GetDatatable(Strsql);
                        // An empty DIFFDATE leaves the value at 0, which counts as already past
                        // the cut-off.
                        if(tblDiffHours1!=null  && tblDiffHours1.Rows.Count >0)
                          { if(tblDiffHours1.Rows[0]["DIFFDATE"].ToString().Trim()!="") Diffminutes2 = System.Convert.ToDouble(tblDiffHours1.Rows[0]["DIFFDATE"].ToString().Trim()); }
                   
                        // Before the cut-off there are three outcomes. A specific run (Spec "1")
                        // with a Type may go ahead early. A specific run without a Type is refused
                        // with the Company/Group message. Any other run is refused with the
                        // cut-off message.
                        if (Diffminutes2 < 0){
                            if (Spec == "1"){
                                if (Type == ""){
                                    // hashFlag 0 answers in XML. Otherwise the same four keys go
                                    // into the Hashtable and are returned as JSON.
                                    if(hashFlag == 0)
                                        { 
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("ERRMSG");
                                            eSingleV.InnerText = "Specific Company/Group option not selected.";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("NOTRFPOSTED");
                                            eSingleV.InnerText = "";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("NOPLANPOSTED");
                                            eSingleV.InnerText = "";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("RETTRFALL");
                                            eSingleV.InnerText ="0";
                                            eSingleH.AppendChild(eSingleV);
                                            return Sxdoc.InnerXml.ToString().Trim();
                                        }
                                        else
                                        { 
                                            hst.Add("ERRMSG", "Specific Company/Group option not selected.");
                                            hst.Add("NOTRFPOSTED", "");
                                            hst.Add("NOPLANPOSTED", "");
                                            hst.Add("RETTRFALL", "0");
                                            return JsonConvert.SerializeObject(hst);
                                        }
                                }
                            }
                            else{
                                if(hashFlag == 0)
                                        { 
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("ERRMSG");
                                            eSingleV.InnerText = "Post Tariff All is possible only after 21:30 Hours.";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("NOTRFPOSTED");
                                            eSingleV.InnerText = "";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("NOPLANPOSTED");
                                            eSingleV.InnerText = "";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("RETTRFALL");
                                            eSingleV.InnerText ="0";
                                            eSingleH.AppendChild(eSingleV);
                                            return Sxdoc.InnerXml.ToString().Trim();
                                        }
                                        else
                                        { 
                                            hst.Add("ERRMSG", "Post Tariff All is possible only after 21:30 Hours.");
                                            hst.Add("NOTRFPOSTED", "");
                                            hst.Add("NOPLANPOSTED", "");
                                            hst.Add("RETTRFALL", "0");
                                            return JsonConvert.SerializeObject(hst);
                                        }
                            }
                        }
                    }

                }
                else{

                    // Same gate as above, but users with EntityKeyData may post from 12:00 on the
                    // account date instead of 21:30.
                    if (Account_Dt(CompId) == GetCurDtOnly( "D" , CompId)){
                        // At 11:00, for example, the difference is -3600 seconds and the request
                        // is refused. From 12:00 on it is 0 or positive and posting continues.
                        Strsql = "SELECT DATEDIFF(\"s\",'" + csDate.wFormatDate(Account_Dt(CompId), csDate.wDateFormat.wMMDDYYY).Trim() + " 12:00:00','" + GetCurDt() + "') AS DIFFDATE";
                        DataTable tblDiffHours1 = objCon.GetDatatable(Strsql);
                        if(tblDiffHours1!=null  && tblDiffHours1.Rows.Count >0)
                           { if(tblDiffHours1.Rows[0]["DIFFDATE"].ToString().Trim()!="") Diffminutes2 = System.Convert.ToDouble(tblDiffHours1.Rows[0]["DIFFDATE"].ToString().Trim()); }
                   
                        if (Diffminutes2 < 0){
                            if (Spec == "1") {
                                if (Type == ""){
                                    if(hashFlag == 0)
                                        { 
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("ERRMSG");
                                            eSingleV.InnerText = "Specific Company/Group option not selected.";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("NOTRFPOSTED");
                                            eSingleV.InnerText = "";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("NOPLANPOSTED");
                                            eSingleV.InnerText = "";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("RETTRFALL");
                                            eSingleV.InnerText ="0";
                                            eSingleH.AppendChild(eSingleV);
                                            return Sxdoc.InnerXml.ToString().Trim();
                                        }
                                        else
                                        { 
                                            hst.Add("ERRMSG", "Specific Company/Group option not selected.");
                                            hst.Add("NOTRFPOSTED", "");
                                            hst.Add("NOPLANPOSTED", "");
                                            hst.Add("RETTRFALL", "0");
                                            return JsonConvert.SerializeObject(hst);
                                        }
                                }
                            }
                            else{
                                if(hashFlag == 0)
                                        { 
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("ERRMSG");
                                            eSingleV.InnerText = "Post Tariff All is possible only after 12:00 Hours.";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("NOTRFPOSTED");
                                            eSingleV.InnerText = "";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("NOPLANPOSTED");
                                            eSingleV.InnerText = "";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("RETTRFALL");
                                            eSingleV.InnerText ="0";
                                            eSingleH.AppendChild(eSingleV);
                                            return Sxdoc.InnerXml.ToString().Trim();
                                        }
                                        else
                                        { 
                                            hst.Add("ERRMSG", "Post Tariff All is possible only after 12:00 Hours.");
                                            hst.Add("NOTRFPOSTED", "");
                                            hst.Add("NOPLANPOSTED", "");
                                            hst.Add("RETTRFALL", "0");
                                            return JsonConvert.SerializeObject(hst);
                                        }
                            }
                        }
                    }
                }
                // Base currency and number of decimals, used only to format amounts in the
                // zero-tariff report.
                string ACCURRENCYNAME = "";
                int V_DecLimit = 0;int ChktaxApplicable;
                 
                    
                    Strsql ="Select Base_Currency_Id, Currency_Format,Currency_Delimit,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT,Multi_Ln_Ind, Def_Dt_Format, D_Ind,A5_ID from MST_COMPANY Where Company_Id = '" + CompId + "'";
                  
                     Dt1 = objCon.GetDatatable(Strsql);
                // A missing company row leaves the base currency empty and the decimal limit at 0.
                if(Dt1 !=null  && Dt1.Rows.Count >0){
                    if ( Dt1.Rows[0]["Base_Currency_ID"].ToString().Trim() !="" ) ACCURRENCYNAME = Dt1.Rows[0]["Base_Currency_ID"].ToString().Trim();
                    // VAL_DECIM_LIMIT is wrapped in ISNULL in the query, so the conversion sees 0
                    // rather than an empty string when the column is null.
                    V_DecLimit = System.Convert.ToInt32(Dt1.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                }
                 

                // Each flag is ISNULL'd to 0 and they act as follows. C15_IND removes audit-4 'G'
                // charges before posting. S14_IND at 0 lets complimentary guest types skip the
                // plan. F1_IND together with Disc_Food 1 switches to the upgrade room type and to
                // package posting. C3_IND of 2 or 3 loads the extra child counts. M10_IND 1
                // selects 'N' charges instead of audit-3 'G' charges. ZZ_IND 1 runs the
                // complimentary item posting.
                Strsql = "SELECT ISNULL(NN_IND,0) AS NN_IND, ISNULL(C15_IND,0) AS C15_IND,ISNULL(S14_IND,0) AS S14_IND, ISNULL(F1_IND,0) AS F1_IND,ISNULL(C3_IND,0) AS C3_IND, ISNULL(M10_IND,0) AS M10_IND,ISNULL(ZZ_IND,0) AS ZZ_IND FROM FO_CONT WHERE COMPANY_ID = '" + CompId.Trim() + "'";
                 
                    
                    Dt1 =objCon.GetDatatable (Strsql);
                // A missing FO_CONT row leaves every flag at 0.
                if(Dt1 != null && Dt1.Rows.Count >0){

                    ChktaxApplicable = System.Convert.ToInt32(Dt1.Rows[0]["NN_IND"].ToString().Trim());
                    CHSTAXAPPL = System.Convert.ToInt32(Dt1.Rows[0]["C15_IND"].ToString().Trim());
                    SERVTAXAPPL = System.Convert.ToInt32(Dt1.Rows[0]["S14_IND"].ToString().Trim());

                    UPGRADEAPPL = System.Convert.ToInt32(Dt1.Rows[0]["F1_IND"].ToString().Trim());
                    CHSTAXAPPLSAMT = System.Convert.ToInt32(Dt1.Rows[0]["C3_IND"].ToString().Trim());
                    CHSTAXAPPLPMT = System.Convert.ToInt32(Dt1.Rows[0]["M10_IND"].ToString().Trim());
                    CHSTAXAPPLPKG = System.Convert.ToInt32(Dt1.Rows[0]["ZZ_IND"].ToString().Trim());
                }
                    
                    // PLAN_APPL_IND 1 enables the plan-posting half of the room loop. Any other
                    // value, or a missing row, posts the tariff only.
                    Strsql = "Select ISNULL(PLAN_APPL_IND,0) AS PLAN_APPL_IND From FO_CONTROL WHERE COMPANY_ID = '" + CompId.Trim() + "'";
                     
                      
                        Dt1 = objCon.GetDatatable(Strsql);
                if(Dt1 != null && Dt1.Rows.Count >0)
                   { PLANAPPL = System.Convert.ToInt32(Dt1.Rows[0]["PLAN_APPL_IND"].ToString().Trim());  }
                 
                string CompString = "";
                 
                    // Quoted, comma-separated guest type ids that count as complimentary, for
                    // example 'X','Y'. The string is empty when there are none.
                    CompString = prcCheckComplimentary(CompId);

                        // From here on, every read and write for the rooms runs through scmd on
                        // sqlconn inside sqlTrans. The posting classes receive the same connection
                        // and command, so a failure in any room rolls back every room of this
                        // call.
                        scmd = new SqlCommand();
                        sqlconn.Open();

                        scmd.Connection = sqlconn;
                        sqlTrans = sqlconn.BeginTransaction();
                        scmd.Transaction = sqlTrans;
                        // Occupied rooms only. Ordering by REG_NO fixes the order in which rooms
                        // are posted.
                        Strsql = "SELECT REG_NO,ROOM_NO FROM FO_ROOM WHERE COMPANY_ID = '" + CompId + "' AND ROOM_STATUS_IND = 'O'";
                   

                        // Apply the Hotel Checkin
                        if (Spec == "1") {
                            // Type "C" limits posting to active check-ins with PARTY_ID equal to
                            // TypeId, and "G" to those with D2_NO equal to TypeId. Any other Type
                            // keeps every occupied room.
                            if (Type == "C"){
                                Strsql +=" AND REG_NO IN (SELECT REG_NO FROM FO_CHECKIN WHERE COMPANY_ID = '" + CompId + "' AND STATUS_IND = 1 AND PARTY_ID ='" + TypeId.Replace("'", "''") + "')";
                            }
                            else if (Type == "G"){
                                Strsql += " AND REG_NO IN (SELECT REG_NO FROM FO_CHECKIN WHERE COMPANY_ID = '" + CompId + "' AND STATUS_IND = 1 AND D2_NO ='" + TypeId.Replace("'", "''") + "')";
                            }
                        }
                        Strsql = Strsql + " ORDER BY REG_NO";
                        DataTable DtRoomNo= new DataTable();
                        scmd.CommandText = Strsql;
                        // The reader is loaded into a DataTable and closed at once. scmd's
                        // connection can hold only one open reader, and the loop issues further
                        // commands on it.
                        SqlDataReader sqDr = scmd.ExecuteReader();
                        DtRoomNo.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 


                        if (DtRoomNo!=null && DtRoomNo.Rows.Count > 0) {
                            // Each pass handles one registration. A continue moves on to the next
                            // room and keeps the earlier rooms' work inside the transaction.
                            for(NoOfRns = 0;  NoOfRns <= DtRoomNo.Rows.Count - 1; NoOfRns ++) {

                                RNo =0; string RmNo="";
                                // An empty REG_NO leaves RNo at 0, and that 0 is then used in the
                                // registration filters below.
                                if(DtRoomNo.Rows[ System.Convert.ToInt32(NoOfRns)]["REG_NO"].ToString().Trim() != "" )  RNo = System.Convert.ToInt64(DtRoomNo.Rows[ System.Convert.ToInt32(NoOfRns)]["REG_NO"].ToString().Trim());
                                if(DtRoomNo.Rows[ System.Convert.ToInt32(NoOfRns)]["ROOM_NO"].ToString().Trim() != "" )  RmNo = DtRoomNo.Rows[ System.Convert.ToInt32(NoOfRns)]["ROOM_NO"].ToString().Trim();
                                // Check The Room Charge is Already Transferred
                                if (fnChkChrgIsTrsfd(CompId , AccDt, RNo, "R","Y")) continue;

                                // Counts this date's room ('R') and extra ('E') transactions for
                                // the registration that are untransferred and already on a bill.
                                Strsql = "SELECT COUNT(*) As TotCnt FROM FC_ROOM_TRN WHERE COMPANY_ID = '" + CompId.Trim() + "' AND TRN_DT = '" + AccDt + "' AND REF_TRN_TY_ID IN ('R','E')";
                                Strsql += " AND REG_NO = " + RNo + " AND TRNSF_IND IS NULL";
                                 
                                     Strsql += " AND BILL_NO IS NOT NULL";
    
                                    DataTable DtBll = new DataTable();
                                    scmd.CommandText = Strsql;
                                    sqDr = scmd.ExecuteReader();
                                    DtBll.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 

                                    long BillCounter =0;
                                    if (DtBll!=null && DtBll.Rows.Count > 0)
                                    {
                                        if ( DtBll.Rows[0]["TotCnt"].ToString().Trim() != "" ) BillCounter = System.Convert.ToInt64(DtBll.Rows[0]["TotCnt"].ToString().Trim());
                                        // One billed charge makes the room skip both tariff and
                                        // plan posting for this run.
                                        if (BillCounter > 0) continue;
                                    }
                                    // Find the Tariff Amount
                                    Strsql="Select ROOM_NO,CONVERT(VARCHAR,ARRIVAL_DT,101) AS ARRIVAL_DT, TARIFF, TARIFF_FORN, K_Ind, A3_Id, Conv_Rate From FO_CHECKIN Where COMPANY_ID = '" + CompId + "' AND REG_NO = " + RNo;
                 
                                      // Tariff source for the room: TARIFF, TARIFF_FORN, K_Ind,
                                      // A3_Id and Conv_Rate from FO_CHECKIN. ARRIVAL_DT is
                                      // returned as mm/dd/yyyy (style 101).
                                      DataTable Trftbl = new DataTable();
                                      scmd.CommandText = Strsql;
                                      sqDr = scmd.ExecuteReader();
                                      Trftbl.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 

                                    if (Trftbl!=null && Trftbl.Rows.Count >0)
                                    {
                                        // A3_Id decides whether Conv_Rate is passed to
                                        // fnCreateTariff below. K_Ind 1 switches the tariff to
                                        // zero amounts.
                                        if (Trftbl.Rows[0]["A3_Id"].ToString().Trim() != "") Room_CY_Id = Trftbl.Rows[0]["A3_Id"].ToString().Trim(); else Room_CY_Id = "";
                                        if (Trftbl.Rows[0]["Conv_Rate"].ToString().Trim() != "") Conv_Rate = System.Convert.ToDouble(Trftbl.Rows[0]["Conv_Rate"].ToString().Trim()); else Conv_Rate = 0;
                                        if (Trftbl.Rows[0]["K_Ind"].ToString().Trim() != "") K_Ind = System.Convert.ToInt32(Trftbl.Rows[0]["K_Ind"].ToString().Trim()) ; else K_Ind = 0;
                                        if (Trftbl.Rows[0]["ARRIVAL_DT"].ToString().Trim() !="") ArrDate = Trftbl.Rows[0]["ARRIVAL_DT"].ToString().Trim(); else ArrDate = "";

                                        // Days from the account date to the arrival date. A
                                        // positive value means the guest arrives after the account
                                        // date; an arrival one day later gives 1, and the room is
                                        // skipped.
                                        Strsql = "SELECT DATEDIFF(\"d\",'" + AccDt + "','" + ArrDate + "') AS DIFFDATE";
                                        DataTable tblDiffHours = new DataTable();
                                        scmd.CommandText = Strsql;
                                        sqDr = scmd.ExecuteReader();
                                        tblDiffHours.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 

                                        if (tblDiffHours!=null  && tblDiffHours.Rows.Count > 0)
                                        {
                                            if (System.Convert.ToDouble(tblDiffHours.Rows[0]["DIFFDATE"].ToString().Trim()) > 0) continue;
                                        }
                                    
                                        if (Trftbl.Rows[0]["TARIFF"].ToString().Trim() != "") TarT = System.Convert.ToDouble(Trftbl.Rows[0]["TARIFF"].ToString().Trim()); else TarT = 0;
                                        if (Trftbl.Rows[0]["TARIFF_FORN"].ToString().Trim() != "")  TarF = System.Convert.ToDouble(Trftbl.Rows[0]["TARIFF_FORN"].ToString().Trim()); else TarF = 0;
                                    }
                                    // Reverse the existing transactions
                                    Strsql =" Select '' as To_Ty," + RNo + " as T_R_N";
                                    
                                      // The query above returns one row built from literals: To_Ty
                                      // empty and T_R_N equal to the registration number. The loop
                                      // below therefore runs once for the room.
                                      DataTable BlTrn = new DataTable();
                                      scmd.CommandText = Strsql;
                                      sqDr = scmd.ExecuteReader();
                                      BlTrn.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 
                                    long BillNo = 0;long TrnNo = 0;string TrnId= "";string TransId = "";

                                    if (BlTrn!=null && BlTrn.Rows.Count > 0)
                                    {
                                        for(int L = 0; L <= BlTrn.Rows.Count - 1; L ++) {
                                            BillNo = 0;TrnNo  = 0;TrnId = "";TransId ="";
                                               
                                                if(BlTrn.Rows[L]["T_R_N"].ToString().Trim()!="") TrnNo = System.Convert.ToInt64(BlTrn.Rows[L]["T_R_N"].ToString().Trim());
                                                if (BlTrn.Rows[L]["To_Ty"].ToString().Trim() !="") TransId = BlTrn.Rows[L]["To_Ty"].ToString().Trim();

                                                // Picks this date's 'R' and 'E' guest charges with
                                                // A_IND null for the registration. Each one is
                                                // removed together with its room transactions before
                                                // the tariff is posted again below.
                                                Strsql = "SELECT CHR_TRN_TY_ID , CHR_TRN_NO FROM FC_GUEST_CHR WHERE COMPANY_ID = '" + CompId.Trim() + "' AND (CHR_TRN_TY_ID = 'R' OR CHR_TRN_TY_ID = 'E') AND TRN_DT = '" + AccDt + "' AND REG_NO = " + RNo + " AND A_IND IS NULL";

                                                DataTable GstChr = new DataTable();
                                                scmd.CommandText = Strsql;
                                                sqDr = scmd.ExecuteReader();
                                                GstChr.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 


                                                if (GstChr!=null && GstChr.Rows.Count > 0){
                                                    for(int m = 0; m <= GstChr.Rows.Count - 1; m ++) {
                                                        TrnId = GstChr.Rows[m]["CHR_TRN_TY_ID"].ToString().Trim();
                                                        if (GstChr.Rows[m]["CHR_TRN_NO"].ToString().Trim() !="") BillNo = System.Convert.ToInt64(GstChr.Rows[m]["CHR_TRN_NO"].ToString().Trim()); else BillNo = 0;
                                                        // Room transactions are deleted first, matched on
                                                        // charge type and REF_BILL_NO equal to CHR_TRN_NO.
                                                        // The guest charge itself is deleted next.
                                                        Strsql = "DELETE FROM FC_ROOM_TRN WHERE COMPANY_ID = '" + CompId.Trim() + "' AND REF_TRN_TY_ID = '" + TrnId + "' AND REF_BILL_NO = " + BillNo + " AND REG_NO = " + RNo + " AND TRNSF_IND IS NULL";

                                                        scmd.Connection = sqlconn;
                                                        scmd.CommandText = Strsql;
                                                        j = scmd.ExecuteNonQuery();
                                                        // Recomputes the FO_PM_C amount for the number in
                                                        // TrnNo when the transfer type is "T". It runs on
                                                        // the same command, inside the transaction.
                                                        if (TrnNo != 0 && TransId == "T"){
                                                            prcCalcPayMasterChrAmt(TrnNo, "N", scmd,  CompId );
                                                        }
                                                        Strsql = "DELETE FROM FC_GUEST_CHR WHERE COMPANY_ID = '" + CompId.Trim() + "' AND (CHR_TRN_TY_ID = 'R' OR CHR_TRN_TY_ID = 'E') AND CHR_TRN_NO = '" + BillNo + "' AND REG_NO = " + RNo + " AND A_IND IS NULL";

                                                        scmd.Connection = sqlconn;
                                                        scmd.CommandText = Strsql;
                                                        j = scmd.ExecuteNonQuery();
                                                    }
                                                }

                                                // With C15_IND set, this date's audit-4 'G' charges
                                                // with status other than 9 are also removed,
                                                // together with their room transactions and detail
                                                // rows.
                                                if (CHSTAXAPPL == 1){
                                                    Strsql = "SELECT CHR_TRN_TY_ID , CHR_TRN_NO FROM FC_GUEST_CHR WHERE COMPANY_ID = '" + CompId.Trim() + "' AND TRN_DT = '" + AccDt + "' AND Status <> 9 AND CHR_TRN_TY_ID = 'G' AND AUDIT_IND = 4 AND REG_NO = " + RNo + " AND A_IND IS NULL";

                                                    DataTable dtSplChrg = new DataTable();
                                                    scmd.CommandText = Strsql;
                                                    sqDr = scmd.ExecuteReader();
                                                    dtSplChrg.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 
                                                    
                                                    if (dtSplChrg != null && dtSplChrg.Rows.Count > 0){
                                                        for(int intSpl = 0; intSpl <= dtSplChrg.Rows.Count - 1; intSpl ++) {
                                                            BillNo = 0;TrnId = dtSplChrg.Rows[intSpl]["CHR_TRN_TY_ID"].ToString().Trim();
                                                            if (dtSplChrg.Rows[intSpl]["CHR_TRN_NO"].ToString().Trim() !="") BillNo =System.Convert.ToInt64(dtSplChrg.Rows[intSpl]["CHR_TRN_NO"].ToString().Trim());
                                                            
                                                            Strsql = "DELETE FROM FC_ROOM_TRN WHERE COMPANY_ID = '" + CompId.Trim() + "' AND REF_TRN_TY_ID = '" + TrnId + "' AND REF_BILL_NO = " + BillNo + " AND REG_NO = " + RNo + " AND TRNSF_IND IS NULL";

                                                            scmd.Connection = sqlconn;
                                                            scmd.CommandText = Strsql;
                                                            j = scmd.ExecuteNonQuery();
                                                            
                                                            // Detail rows are deleted by charge type and number
                                                            // only, with no date or registration filter.
                                                            Strsql = "DELETE FROM FC_GUEST_CHR_DET WHERE COMPANY_ID = '" + CompId.Trim() + "' AND CHR_TRN_TY_ID = '" + TrnId + "' AND CHR_TRN_NO = " + BillNo;

                                                            scmd.Connection = sqlconn;
                                                            scmd.CommandText = Strsql;
                                                            j = scmd.ExecuteNonQuery();
                                                            
                                                            Strsql = "DELETE FROM FC_GUEST_CHR WHERE COMPANY_ID = '" + CompId.Trim() + "' AND TRN_DT = '" + AccDt + "' AND Status <> 9  AND CHR_TRN_NO = " + BillNo + " AND CHR_TRN_TY_ID = 'G' AND AUDIT_IND = 4 AND REG_NO = " + RNo + " AND A_IND IS NULL";

                                                            scmd.Connection = sqlconn;
                                                            scmd.CommandText = Strsql;
                                                            j = scmd.ExecuteNonQuery();
                                                        }
                                                    }
                                                }
                                            }
                                    }

                                    bool SRet = false;

                                    // A new instance for each room. It shares sqlconn and scmd, so
                                    // its writes join sqlTrans and roll back with everything else.
                                    clsCreateTariff wCreateTariff = new clsCreateTariff();
                                    wCreateTariff.COMPANY_ID = CompId.Trim();
                                    wCreateTariff.DB_TYPE = "1";
                                    wCreateTariff.CONSTR = ConString;
                                    wCreateTariff.USERID = UserID;
                                    wCreateTariff.OBJSQLCON = sqlconn;
                                    wCreateTariff.OBJSQLCMD = scmd;

                                    // When K_Ind is not 1, TARIFF and TARIFF_FORN are passed.
                                    // Conv_Rate and a true ninth argument are sent only when A3_Id
                                    // holds a currency; an empty A3_Id sends a rate of 0. When
                                    // K_Ind is 1, the amounts are zero and K_Ind itself is passed.
                                    if (!(K_Ind == 1)){
                                        if (Room_CY_Id != "") {
                                            SRet = wCreateTariff.fnCreateTariff(RNo.ToString(), s_Ac_Dt, TarT, TarF, 0, Conv_Rate, false, 0, true, "", 0);
                                        }
                                        else{
                                            SRet = wCreateTariff.fnCreateTariff( RNo.ToString(), s_Ac_Dt, TarT, TarF, 0, 0, false, 0, false, "", 0);
                                        }
                                    }
                                    else if (K_Ind == 1){
                                        if (Room_CY_Id != "") {
                                            SRet = wCreateTariff.fnCreateTariff(RNo.ToString(), s_Ac_Dt, 0, 0, 0, Conv_Rate, false, K_Ind, false, "", 0);
                                        }
                                        else{
                                            SRet = wCreateTariff.fnCreateTariff(RNo.ToString(), s_Ac_Dt, 0, 0, 0, 0, false, K_Ind, false, "", 0);
                                        }
                                    }
                                    // A failed room aborts the whole run. Every room already
                                    // posted in this call is rolled back, and the response carries
                                    // zero counts with an empty ERRMSG.
                                    if (!SRet){
                                        sqlTrans.Rollback();
                                        sqlconn.Close();

                                        if(hashFlag == 0)
                                        { 
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("ERRMSG");
                                            eSingleV.InnerText = "";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("NOTRFPOSTED");
                                            eSingleV.InnerText = "0";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("NOPLANPOSTED");
                                            eSingleV.InnerText = "0";
                                            eSingleH.AppendChild(eSingleV);
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement("RETTRFALL");
                                            eSingleV.InnerText ="0";
                                            eSingleH.AppendChild(eSingleV);
                                            return Sxdoc.InnerXml.ToString().Trim();
                                        }
                                        else
                                        { 
                                            hst.Add("ERRMSG", "");
                                            hst.Add("NOTRFPOSTED", "0");
                                            hst.Add("NOPLANPOSTED", "0");
                                            hst.Add("RETTRFALL", "0");
                                            return JsonConvert.SerializeObject(hst);
                                        }
                                    }
                                    // Counted only after the tariff call succeeds. The count is
                                    // still discarded if a later room fails.
                                    NoTariffPosted = NoTariffPosted + 1;

                                    // Plan posting is skipped unless PLAN_APPL_IND is 1.
                                    if (PLANAPPL != 1) continue;

                                        double Plan_Amt = 0;string Rate_Ty_Id="" ;string Room_Ty_Id_="";string CY_Id="";string Plan_Chr_Dt="" ;string Plan_Id="";string PlanArrDt="";
                                        long Adult =0; long TariffOccupiedFor = 0; long CPax = 0;int CHILD=0;double PL_C=0;
                                        double PL_C_F=0;double Plan_Amt_Forn=0;
                                        double Food = 0;double Bev = 0;
                                        int Ch_2 = 0;int Ch_3 = 0;double P_C2 =0;double P_C3 = 0; double P_C2_F =0;double P_C3_F = 0;

                                        // Skip the room when the plan charge is already transferred
                                        if (fnChkChrgIsTrsfd(CompId, AccDt, RNo, "P", "Y")) continue;
                                        // Together with the 'P' check above, an 'N' entry in
                                        // AAFO0M0543 for this date and registration skips the
                                        // plan. The tariff already posted for the room is kept.
                                        if (fnChkChrgIsTrsfd(CompId, AccDt, RNo, "N", "Y")) continue;

                                         // Reads the check-in again for the plan fields.
                                         // Plan_Chr_Dt is rebuilt as mm/dd/yyyy hh:mm:ss from
                                         // styles 101 and 108.
                                         Strsql = "Select isnull(adult,0) adult,Plan_Amt,Pax,CONVERT(varchar,Plan_Chr_Dt, 101) + ' ' + CONVERT(varchar,Plan_Chr_Dt, 108) AS Plan_Chr_Dt,Plan_Id , CONVERT(VARCHAR,ARRIVAL_DT,101) AS ARRIVAL_DT, Plan_Amt_Forn, Tariff_Occup_For, Pl_C, Pl_C_F, Child,Room_Ty_Id, Currency_Id, Rate_Ty_Id, Disc_Food, Upgrade_Room_Ty_Id,Disc_Bevr, Guest_Ty_Id, Ch_2, Ch_3, K_Ind From FO_CHECKIN Where Company_Id = '" + CompId.Trim() + "' and Reg_No = " + RNo ;       
                                          
                                        DataTable TblPkgPos = new DataTable();
                                        scmd.CommandText = Strsql;
                                        sqDr = scmd.ExecuteReader();
                                        TblPkgPos.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 
                                            
                                        if (TblPkgPos != null && TblPkgPos.Rows.Count >0)
                                        {
                                             // K_Ind is read again here and decides which plan
                                             // branch runs further down.
                                             K_Ind = 0;
                                             if (TblPkgPos.Rows[0]["K_Ind"].ToString().Trim()!="") K_Ind = System.Convert.ToInt32(TblPkgPos.Rows[0]["K_Ind"].ToString().Trim());
                                            string Guest_Ty_Id = TblPkgPos.Rows[0]["Guest_Ty_Id"].ToString().Trim();
                                            // CompString elements keep their quotes, so the guest
                                            // type is wrapped in quotes before comparing;
                                            // "'X','Y'" matches Guest_Ty_Id X, for example. A
                                            // match counts only when S14_IND is 0.
                                            string[] ary=CompString.Split(',');
                                            bool IsComplimentary = false;
                                            for( j=0; j<ary.Length ; j++) {
                                                if (ary[j].Trim()=="'" + Guest_Ty_Id +"'"  && SERVTAXAPPL ==0 ){
                                                    IsComplimentary = true;
                                                    break;
                                                }
                                            }
                                            // Complimentary guests are not charged the plan
                                            if (IsComplimentary) continue;

                                            PlanArrDt = TblPkgPos.Rows[0]["ARRIVAL_DT"].ToString().Trim();
                                           // Same arrival check as for the tariff, using the
                                           // arrival date from this second read.
                                           Strsql = "SELECT DATEDIFF(\"d\",'"+ AccDt +"','"+ PlanArrDt +"') AS DIFFDATE";
                                                 
                                            DataTable TblNewDiff = new DataTable();
                                            scmd.CommandText = Strsql;
                                            sqDr = scmd.ExecuteReader();
                                            TblNewDiff.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 
                                            
                                            if (TblNewDiff!=null && TblNewDiff.Rows.Count > 0)
                                            {
                                                if (System.Convert.ToDouble(TblNewDiff.Rows[0]["DIFFDATE"].ToString().Trim())  > 0) continue;
                                            }
                                            TariffOccupiedFor = CPax = 0;Bev = Food = Plan_Amt_Forn = Plan_Amt = 0;Plan_Chr_Dt = Plan_Id = "";
                                            if (TblPkgPos.Rows[0]["Adult"].ToString().Trim()!="") Adult = System.Convert.ToInt64(TblPkgPos.Rows[0]["Adult"].ToString().Trim());
                                            if (TblPkgPos.Rows[0]["Tariff_Occup_For"].ToString().Trim() !="") TariffOccupiedFor = System.Convert.ToInt64(TblPkgPos.Rows[0]["Tariff_Occup_For"].ToString().Trim());
                                            if (TblPkgPos.Rows[0]["Pax"].ToString().Trim() !="") CPax = System.Convert.ToInt64(TblPkgPos.Rows[0]["Pax"].ToString().Trim());
                                            if (TblPkgPos.Rows[0]["Plan_Amt"].ToString().Trim() != "") Plan_Amt = System.Convert.ToDouble(TblPkgPos.Rows[0]["Plan_Amt"].ToString().Trim());
                                            if (TblPkgPos.Rows[0]["Plan_Amt_Forn"].ToString().Trim() != "") Plan_Amt_Forn = System.Convert.ToDouble(TblPkgPos.Rows[0]["Plan_Amt_Forn"].ToString().Trim());
                                            if (TblPkgPos.Rows[0]["Plan_Chr_Dt"].ToString().Trim() !="" ) Plan_Chr_Dt = TblPkgPos.Rows[0]["Plan_Chr_Dt"].ToString().Trim();
                                            if (TblPkgPos.Rows[0]["Plan_ID"].ToString().Trim()!="") Plan_Id = TblPkgPos.Rows[0]["Plan_ID"].ToString().Trim();
                                            if (TblPkgPos.Rows[0]["Child"].ToString().Trim()!="") CHILD =  System.Convert.ToInt32(TblPkgPos.Rows[0]["Child"].ToString().Trim());
                                            if (TblPkgPos.Rows[0]["Pl_C"].ToString().Trim()!="") PL_C = System.Convert.ToDouble(TblPkgPos.Rows[0]["Pl_C"].ToString().Trim());
                                            if (TblPkgPos.Rows[0]["Pl_C_F"].ToString().Trim() != "" ) PL_C_F = System.Convert.ToDouble(TblPkgPos.Rows[0]["Pl_C_F"].ToString().Trim());
                                            if (TblPkgPos.Rows[0]["Room_Ty_Id"].ToString().Trim() !="") Room_Ty_Id_ = TblPkgPos.Rows[0]["Room_Ty_Id"].ToString().Trim();
                                            if (TblPkgPos.Rows[0]["Rate_Ty_Id"].ToString().Trim() !="") Rate_Ty_Id = TblPkgPos.Rows[0]["Rate_Ty_Id"].ToString().Trim();
                                            if (TblPkgPos.Rows[0]["Currency_Id"].ToString().Trim() !="") CY_Id = TblPkgPos.Rows[0]["Currency_Id"].ToString().Trim();
                                            if (TblPkgPos.Rows[0]["Disc_Food"].ToString().Trim() !="") Food = System.Convert.ToDouble(TblPkgPos.Rows[0]["Disc_Food"].ToString().Trim());
                                            if (TblPkgPos.Rows[0]["DISC_BEVR"].ToString().Trim() != "" ) Bev = System.Convert.ToDouble(TblPkgPos.Rows[0]["DISC_BEVR"].ToString().Trim());

                                            // With F1_IND set and Disc_Food equal to 1, the plan
                                            // and the package use Upgrade_Room_Ty_Id whenever that
                                            // column is filled.
                                            if (UPGRADEAPPL == 1 && Food == 1){
                                                if (TblPkgPos.Rows[0]["Upgrade_Room_Ty_Id"].ToString().Trim() != "") Room_Ty_Id_ = TblPkgPos.Rows[0]["Upgrade_Room_Ty_Id"].ToString().Trim();
                                            }

                                            Ch_2 = 0;Ch_3 = 0;P_C2 =0;P_C3 = 0;P_C2_F =0;P_C3_F = 0;

                                            // C3_IND 2 or 3 brings in two extra child bands. The
                                            // counts Ch_2 and Ch_3 come from FO_CHECKIN, and the
                                            // rates P_C2 and P_C3 with their foreign values come
                                            // from FO_CHECKIN_C. Otherwise they all stay 0.
                                            if ((CHSTAXAPPLSAMT == 2) || (CHSTAXAPPLSAMT == 3)){
                                                if (TblPkgPos.Rows[0]["Ch_2"].ToString().Trim() != "" )  Ch_2 = System.Convert.ToInt32(TblPkgPos.Rows[0]["Ch_2"].ToString().Trim());
                                                if (TblPkgPos.Rows[0]["Ch_3"].ToString().Trim() != "" ) Ch_3 = System.Convert.ToInt32(TblPkgPos.Rows[0]["Ch_3"].ToString().Trim());

                                                Strsql = "Select P_C2, P_C3, P_C2_F, P_C3_F From FO_CHECKIN_C Where Company_Id='" + CompId.Trim() + "' and R_No =" + RNo;

                                                DataTable tblDiffHours = new DataTable();
                                                scmd.CommandText = Strsql;
                                                sqDr = scmd.ExecuteReader();
                                                tblDiffHours.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 
                                            
                                            if (tblDiffHours!=null && tblDiffHours.Rows.Count > 0){
                                                    if (tblDiffHours.Rows[0]["P_C2"].ToString().Trim() !="")  P_C2 = System.Convert.ToDouble(tblDiffHours.Rows[0]["P_C2"].ToString().Trim());
                                                    if (tblDiffHours.Rows[0]["P_C3"].ToString().Trim() != "" ) P_C3 = System.Convert.ToDouble(tblDiffHours.Rows[0]["P_C3"].ToString().Trim());
                                                    if (tblDiffHours.Rows[0]["P_C2_F"].ToString().Trim() != "" ) P_C2_F = System.Convert.ToDouble(tblDiffHours.Rows[0]["P_C2_F"].ToString().Trim()) ;
                                                    if (tblDiffHours.Rows[0]["P_C3_F"].ToString().Trim() != "") P_C3_F = System.Convert.ToDouble(tblDiffHours.Rows[0]["P_C3_F"].ToString().Trim());
                                                }
                                            }
                                        }

                                        // Skip the room when the plan charge is already billed
                                        long PlanBillCounter = 0;
                                        // Any billed, untransferred 'P' room transaction on this
                                        // date stops plan posting for the room.
                                        Strsql = "Select Count(*) As BillCounter from FC_ROOM_TRN Where Company_Id = '" + CompId.Trim() + "' and Ref_Trn_Ty_Id = 'P' and Trn_DT = '" + AccDt + "' And Bill_No Is Not Null AND REG_NO = " + RNo + " AND TRNSF_IND IS NULL";

                                        DataTable DtPlanBll = new DataTable();
                                        scmd.CommandText = Strsql;
                                        sqDr = scmd.ExecuteReader();
                                        DtPlanBll.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 

                                        if (DtPlanBll != null && DtPlanBll.Rows.Count > 0)
                                        {
                                            if (DtPlanBll.Rows[0]["BillCounter"].ToString().Trim() != "") PlanBillCounter = System.Convert.ToInt64(DtPlanBll.Rows[0]["BillCounter"].ToString().Trim());
                                        }
                                        if (PlanBillCounter > 0) continue;

                                        // Reverse the existing plan charges
                                        long PlanChrNo = 0;
                                        // Every unbilled 'P' guest charge of the date is removed,
                                        // together with its room transactions, before the plan is
                                        // posted again.
                                        Strsql = "Select Chr_Trn_No from FC_GUEST_CHR Where Company_Id = '" + CompId.Trim() + "' and Chr_Trn_Ty_Id = 'P' and Trn_Dt = '" + AccDt + "'";
                                        Strsql += " AND REG_NO = " + RNo + " AND A_IND IS NULL";

                                        DataTable DtPlanChr = new DataTable();
                                        scmd.CommandText = Strsql;
                                        sqDr = scmd.ExecuteReader();
                                        DtPlanChr.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 

                                        if (DtPlanChr != null && DtPlanChr.Rows.Count > 0)
                                        {
                                            for (int p = 0; p <= DtPlanChr.Rows.Count - 1; p++) {
                                                if (DtPlanChr.Rows[p]["Chr_Trn_No"].ToString().Trim() != "") PlanChrNo = System.Convert.ToInt64(DtPlanChr.Rows[p]["Chr_Trn_No"].ToString().Trim());

                                                Strsql = "DELETE FROM FC_ROOM_TRN WHERE COMPANY_ID = '" + CompId.Trim() + "' AND REF_TRN_TY_ID = 'P' AND REF_BILL_NO = '" + PlanChrNo + "'";
                                                Strsql += " AND REG_NO = " + RNo + " AND TRNSF_IND IS NULL";

                                                scmd.Connection = sqlconn;
                                                scmd.CommandText = Strsql;
                                                j = scmd.ExecuteNonQuery();

                                                Strsql = "DELETE FROM FC_GUEST_CHR WHERE COMPANY_ID = '" + CompId.Trim() + "' AND CHR_TRN_TY_ID = 'P' AND Chr_Trn_No = '" + PlanChrNo + "'";
                                                Strsql += " AND REG_NO = " + RNo + " AND A_IND IS NULL";

                                                scmd.Connection = sqlconn;
                                                scmd.CommandText = Strsql;
                                                j = scmd.ExecuteNonQuery();
                                            }
                                        }

                                        // Gets the same connection and command, so its writes are
                                        // part of sqlTrans.
                                        WinTariffPosting.clsCreatePlanPost wCreatePlanPost = new clsCreatePlanPost();

                                        wCreatePlanPost.COMPANY_ID = CompId.Trim();
                                        wCreatePlanPost.DB_TYPE = "1";
                                        wCreatePlanPost.CONSTR = ConString;
                                        wCreatePlanPost.USERID = UserID;
                                        wCreatePlanPost.OBJSQLCON = sqlconn;
                                        wCreatePlanPost.OBJSQLCMD = scmd;
                                        
                                        // Three outcomes. A positive Plan_Amt with K_Ind 0 posts
                                        // the normal plan. K_Ind 1 posts a day-use plan with zero
                                        // amounts and flag 1. Anything else posts no plan and only
                                        // resets Plan_Chr_Dt through prcUpdateFoCheckin; Plan_Amt
                                        // 0 with K_Ind 0, for example, takes that last branch.
                                        if ((Plan_Amt > 0) && (K_Ind == 0)){
                                            //********** Normal Plan ************
                                            SRet = wCreatePlanPost.fnNewCreatePlanTrn(RNo, RmNo, s_Ac_Dt, Plan_Amt, Plan_Amt_Forn, Plan_Id, 0, PL_C, PL_C_F, CHILD, P_C2, P_C2_F, Ch_2, P_C3, P_C3_F, Ch_3, false, 0, 0, 0);
                                            // Incremented before SRet is checked; a failure below
                                            // discards the count together with the rest of the
                                            // run.
                                            NoPlanPosted = NoPlanPosted+ 1;
                                        }
                                        else if (K_Ind == 1){
                                            //DayUse Plan,
                                            SRet = wCreatePlanPost.fnNewCreatePlanTrn(RNo, RmNo, s_Ac_Dt, 0, 0, Plan_Id, 1, 0, 0, CHILD, 0, 0, 0, 0, 0, 0, false, 0, K_Ind, 0);
                                            NoPlanPosted = NoPlanPosted+ 1;
                                        }
                                        else{
                                            SRet = true;
                                            // Runs on scmd, inside the same transaction.
                                            prcUpdateFoCheckin(CompId, RNo, RmNo, AccDt);
                                        }

                                        // A failed plan rolls back the entire run, including every
                                        // tariff already posted.
                                        if (!SRet){
                                            sqlTrans.Rollback();sqlconn.Close();

                                            if(hashFlag == 0)
                                            { 
                                                eSingleV = null;
                                                eSingleV = Sxdoc.CreateElement("ERRMSG");
                                                eSingleV.InnerText = "";
                                                eSingleH.AppendChild(eSingleV);
                                                eSingleV = null;
                                                eSingleV = Sxdoc.CreateElement("NOTRFPOSTED");
                                                eSingleV.InnerText = "0";
                                                eSingleH.AppendChild(eSingleV);
                                                eSingleV = null;
                                                eSingleV = Sxdoc.CreateElement("NOPLANPOSTED");
                                                eSingleV.InnerText = "0";
                                                eSingleH.AppendChild(eSingleV);
                                                eSingleV = null;
                                                eSingleV = Sxdoc.CreateElement("RETTRFALL");
                                                eSingleV.InnerText ="0";
                                                eSingleH.AppendChild(eSingleV);
                                                return Sxdoc.InnerXml.ToString().Trim();
                                            }
                                            else
                                            { 
                                                hst.Add("ERRMSG", "");
                                                hst.Add("NOTRFPOSTED", "0");
                                                hst.Add("NOPLANPOSTED", "0");
                                                hst.Add("RETTRFALL", "0");
                                                return JsonConvert.SerializeObject(hst);
                                            }

                                         }
                                        // ********************
                                        // SPECIAL CHARGES
                                        // ********************

                                        if (UPGRADEAPPL == 1 && Food == 1){
                                            // Reverse Spl Charges
                                            TrnNo = 0;BillNo = 0;TrnId = "";TransId = "";

                                            // Same one-row literal query as in the tariff
                                            // reversal: To_Ty empty and T_R_N equal to the
                                            // registration number.
                                            Strsql = " Select '' as To_Ty," + RNo + " as T_R_N";

                                            DataTable SplTrn = new DataTable();
                                            scmd.CommandText = Strsql;
                                            sqDr = scmd.ExecuteReader();
                                            SplTrn.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 
                                            
                                            bool BilledChrg = false;
                                            if (SplTrn != null && SplTrn.Rows.Count > 0)
                                            {
                                                
                                                for(int SN = 0; SN <= SplTrn.Rows.Count - 1; SN ++) {
                                                    if (SplTrn.Rows[SN]["T_R_N"].ToString().Trim() != "") TrnNo = System.Convert.ToInt64(SplTrn.Rows[SN]["T_R_N"].ToString().Trim());
                                                    if (SplTrn.Rows[SN]["To_Ty"].ToString().Trim() != "" ) TransId = SplTrn.Rows[SN]["To_Ty"].ToString().Trim();

                                                    // Special charges are of type 'N' when M10_IND is 1,
                                                    // and otherwise type 'G' with AUDIT_IND 3. Rows with
                                                    // status 9 are left out.
                                                    Strsql = " SELECT CHR_TRN_TY_ID , CHR_TRN_NO FROM FC_GUEST_CHR WHERE COMPANY_ID = '" + CompId + "' AND TRN_DT = '" + AccDt + "' AND Status <> 9 ";
                                                    if (CHSTAXAPPLPMT == 1) {
                                                        Strsql += " AND CHR_TRN_TY_ID = 'N'";
                                                    }
                                                    else {
                                                        Strsql += " AND CHR_TRN_TY_ID = 'G' AND AUDIT_IND = 3";
                                                    }
                                                    Strsql += " AND REG_NO = " + RNo + " AND A_IND IS NULL";

                                                    DataTable CHKCHRGCHR = new DataTable();
                                                    scmd.CommandText = Strsql;
                                                    sqDr = scmd.ExecuteReader();
                                                    CHKCHRGCHR.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 
                                                    
                                                    if (CHKCHRGCHR != null && CHKCHRGCHR.Rows.Count > 0){
                                                        
                                                        for(int m = 0; m <= CHKCHRGCHR.Rows.Count - 1; m ++) {
                                                            TrnId = CHKCHRGCHR.Rows[m]["CHR_TRN_TY_ID"].ToString().Trim();
                                                            if (CHKCHRGCHR.Rows[m]["CHR_TRN_NO"].ToString().Trim() != "" ) BillNo = System.Convert.ToInt64(CHKCHRGCHR.Rows[m]["CHR_TRN_NO"].ToString().Trim()); else BillNo = 0;
                                                            // Rows with transfer type "T" and a number are not
                                                            // checked for billing.
                                                            if (TrnNo != 0 && TransId == "T") continue;
                                                            
                                                            // A billed, untransferred room transaction for any
                                                            // such charge sets BilledChrg and ends the check.
                                                            Strsql = " SELECT COUNT(*) AS BillCounter FROM FC_ROOM_TRN WHERE COMPANY_ID = '" + CompId + "' AND REF_TRN_TY_ID = '" + TrnId + "' AND REF_BILL_NO = " + BillNo + " AND BILL_NO IS NOT NULL AND REG_NO = " + RNo + " AND TRNSF_IND IS NULL";
                       
                                                            DataTable DR = new DataTable();
                                                            scmd.CommandText = Strsql;
                                                            sqDr = scmd.ExecuteReader();
                                                            DR.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 

                                                            if (!(DR==null || DR.Rows.Count <= 0))
                                                            {
                                                                if (System.Convert.ToInt64(DR.Rows[0]["BillCounter"].ToString().Trim()) > 0) { BilledChrg = true; break; }
                                                            }
                                                        }
                                                    }
                                                    // When a charge is billed, nothing is removed and no
                                                    // package is posted for this room.
                                                    if (BilledChrg) break;

                                                        // The same charges are read again and removed in
                                                        // this order: room transactions, then detail rows,
                                                        // then the guest charge, filtered by the same type
                                                        // rule.
                                                        Strsql = "SELECT CHR_TRN_TY_ID , CHR_TRN_NO FROM FC_GUEST_CHR WHERE COMPANY_ID = '" +  CompId + "' AND TRN_DT = '" + AccDt + "' AND Status <> 9";
                                                        
                                                        if (CHSTAXAPPLPMT == 1) {
                                                            Strsql += " AND CHR_TRN_TY_ID = 'N'";
                                                        }
                                                        else {
                                                            Strsql += " AND CHR_TRN_TY_ID = 'G' AND AUDIT_IND = 3";
                                                        }
                                                        Strsql += " AND REG_NO = " + RNo + " AND A_IND IS NULL";

                                                         DataTable CheckinCheckout = new DataTable();
                                                        scmd.CommandText = Strsql;
                                                        sqDr = scmd.ExecuteReader();
                                                        CheckinCheckout.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 

                                                        if (CheckinCheckout!=null && CheckinCheckout.Rows.Count > 0){
                                                             
                                                            for(int m = 0; m <= CheckinCheckout.Rows.Count - 1; m ++) {
                                                                TrnId = CheckinCheckout.Rows[m]["CHR_TRN_TY_ID"].ToString().Trim();
                                                                if (CheckinCheckout.Rows[m]["CHR_TRN_NO"].ToString().Trim() != "") BillNo = System.Convert.ToInt64(CheckinCheckout.Rows[m]["CHR_TRN_NO"].ToString().Trim()); else BillNo = 0;
                                                                Strsql = "DELETE FROM FC_ROOM_TRN WHERE COMPANY_ID = '" + CompId + "' AND REF_TRN_TY_ID = '" + TrnId + "' AND REF_BILL_NO = " + BillNo + " AND REG_NO = " + RNo + " AND TRNSF_IND IS NULL";

                                                                scmd.Connection = sqlconn;
                                                                scmd.CommandText = Strsql;
                                                                j = scmd.ExecuteNonQuery();
                                                                if (TrnNo != 0 && TransId == "T"){ prcCalcPayMasterChrAmt(TrnNo, "N", scmd, CompId); }
                                                                Strsql = "DELETE FROM FC_GUEST_CHR_DET WHERE COMPANY_ID = '" + CompId + "' AND CHR_TRN_TY_ID = '" + TrnId + "' AND CHR_TRN_NO = " + BillNo;

                                                                scmd.Connection = sqlconn;
                                                                scmd.CommandText = Strsql;
                                                                j = scmd.ExecuteNonQuery();
                                                                Strsql = "DELETE FROM FC_GUEST_CHR WHERE COMPANY_ID = '" + CompId + "' AND TRN_DT = '" + AccDt + "' AND Status <> 9  AND CHR_TRN_NO = " + BillNo;
                                                                
                                                                if (CHSTAXAPPLPMT == 1) {
                                                                    Strsql += " AND CHR_TRN_TY_ID = 'N'";
                                                                }
                                                                else {
                                                                    Strsql += " AND CHR_TRN_TY_ID = 'G' AND AUDIT_IND = 3";
                                                                }
                                                                Strsql += " AND REG_NO = " + RNo + " AND A_IND IS NULL";

                                                                scmd.Connection = sqlconn;
                                                                scmd.CommandText = Strsql;
                                                                j = scmd.ExecuteNonQuery();
                                                            }
                                                        }
                                                 }
                                             }

                                            // Package posting runs only when no special charge was
                                            // billed. An empty room currency falls back to the
                                            // base currency.
                                            if (!BilledChrg){
                                                if (CY_Id == "") {
                                                    CY_Id = ACCURRENCYNAME;
                                                }

                                                clsPackagePosting wPackagePosting = new clsPackagePosting();
                                                wPackagePosting.COMPANY_ID = CompId.Trim();
                                                wPackagePosting.DB_TYPE = "1";
                                                wPackagePosting.CONSTR = ConString;
                                                wPackagePosting.USERID = UserID;
                                                wPackagePosting.OBJSQLCON = sqlconn;
                                                wPackagePosting.OBJSQLCMD = scmd;

                                                bool chkret = false;
                                                // Pax is Adult plus CHILD, so 2 adults and 1 child
                                                // pass 3. Bev carries the Disc_Bevr value.
                                                chkret = wPackagePosting.PckgPosting(RmNo, RNo, s_Ac_Dt, Room_Ty_Id_, Rate_Ty_Id, CY_Id, System.Convert.ToInt32(Adult) + System.Convert.ToInt32(CHILD), Bev, false, 0);
                                            }
                                        }
                            }
                        }
                        // Commits all rooms at once and closes sqlconn. fnPostSpAmChrg reopens the
                        // connection for a transaction of its own.
                        sqlTrans.Commit();sqlconn.Close();

                        // Post Spl Amt Charges
                        bool SpAmRet = true;
                        // With ZZ_IND set, complimentary item charges are posted after the main
                        // commit. A failure there leaves tariffs and plans in place and only sets
                        // RETTRFALL to 0.
                        if (CHSTAXAPPLPKG == 1){
                            SpAmRet = fnPostSpAmChrg(CompId , UserID, AccDt );
                        }

                        // Success response: an empty ERRMSG, the two counters, and RETTRFALL 1
                        // unless the complimentary posting failed.
                        if (hashFlag == 0) { 
                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("ERRMSG");
                            eSingleV.InnerText = "";
                            eSingleH.AppendChild(eSingleV);
                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("NOTRFPOSTED");
                            eSingleV.InnerText = NoTariffPosted.ToString();
                            eSingleH.AppendChild(eSingleV);
                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("NOPLANPOSTED");
                            eSingleV.InnerText = NoPlanPosted.ToString();
                            eSingleH.AppendChild(eSingleV);
                            eSingleV = null;
                            eSingleV = Sxdoc.CreateElement("RETTRFALL");
                            eSingleV.InnerText = SpAmRet ? "1" : "0";
                            eSingleH.AppendChild(eSingleV);
                        }
                        else {
                            hst.Add("ERRMSG", "");
                            hst.Add("NOTRFPOSTED", NoTariffPosted.ToString());
                            hst.Add("NOPLANPOSTED", NoPlanPosted.ToString());
                            hst.Add("RETTRFALL", SpAmRet ? "1" : "0");
                        } 

                        // Records AccDt as H4_Dt in FO_CONT through objCon, outside the
                        // transaction that was just committed.
                        Strsql = "Update FO_CONT Set H4_Dt='" + AccDt + "' Where company_id='" + CompId + "'";
                        String POSTRESPONSE =  objCon.Getstringvalue(Strsql);

                        // Report rows for rooms whose posted tariff for the date is zero or
                        // negative. Every column holds a string.
                        DataTable ZeroTrfPosting = new DataTable();
                        ZeroTrfPosting.Columns.Add("ROOMNO");
                        ZeroTrfPosting.Columns.Add("REGNO");
                        ZeroTrfPosting.Columns.Add("GUESTNM");
                        ZeroTrfPosting.Columns.Add("COMPANY");
                        ZeroTrfPosting.Columns.Add("PAX");
                        ZeroTrfPosting.Columns.Add("TARIFF");

                        // Selects room ('R') transactions on AMT revenue with Amt <= 0 for the
                        // date. It leaves out rooms whose category is 'P' in FO_ROOM and
                        // registrations not currently on a non-'P' room.
                        Strsql = " Select Reg_No, Amt from FC_ROOM_TRN Where Company_Id ='" + CompId + "' and Ref_Trn_Ty_Id = 'R' and Revenue_Id ='AMT' And " +
                        " Amt <= 0 and Trn_Dt ='" + AccDt + "' and Room_No not in (select Room_No from FO_ROOM Where Company_Id ='" + CompId + "' and Room_Cat_Id ='P')" +
                        " and Reg_No in (select Reg_No from FO_ROOM Where Company_Id ='" + CompId + "' and Room_Cat_Id <> 'P' and Reg_No is not null)";

                        
                        // Runs after the commit, so it reads the tariffs this call has just
                        // posted.
                        DataTable ZeroTrf = objCon.GetDatatable(Strsql);
                        DataRow DR1=null;
                        if (ZeroTrf!=null  && ZeroTrf.Rows.Count >0)
                        {
                            for(int N1 = 0; N1 <= ZeroTrf.Rows.Count - 1; N1 ++) {
                                // The guest name is the title text from FO_GUEST_INFORM (type 'T')
                                // followed by Guest1_Nm. Party name and pax come from the
                                // check-in.
                                Strsql = " Select A.Reg_No, A.Room_No ,A.Guest1_Title_Id,B.GUEST_INFORM_NM + ' ' + A.Guest1_Nm AS GSTNM,A.Party_Nm,A.Pax From FO_CHECKIN A Left outer join FO_GUEST_INFORM B " +
                                            "on A.Company_id = B.COMPANY_ID and A.Guest1_Title_Id = B.GUEST_INFORM_ID and B.GUEST_INFORM_TY_ID='T' Where A.Company_Id ='" + CompId + "' and A.Reg_No=" + ZeroTrf.Rows[N1]["Reg_No"].ToString().Trim() ;
                     

                                DataTable RGS = objCon.GetDatatable(Strsql);
                                if (RGS!=null  && RGS.Rows.Count >0)
                                {
                                    DR1 = ZeroTrfPosting.NewRow();
                                    DR1["ROOMNO"] = RGS.Rows[0]["Room_No"].ToString().Trim();
                                    DR1["REGNO"] = RGS.Rows[0]["Reg_No"].ToString().Trim();
                                    DR1["GUESTNM"] = RGS.Rows[0]["GSTNM"].ToString().Trim();
                                    DR1["COMPANY"] = RGS.Rows[0]["Party_Nm"].ToString().Trim();
                                    DR1["PAX"] = RGS.Rows[0]["Pax"].ToString().Trim();
                                    // Formats the amount with the base currency and
                                    // VAL_DECIM_LIMIT. An empty Amt leaves TARIFF unset.
                                    if (ZeroTrf.Rows[N1]["Amt"].ToString().Trim() != "" )DR1["TARIFF"] = objFmt.FloatFormat(System.Convert.ToDouble(ZeroTrf.Rows[N1]["Amt"].ToString().Trim()) ,"" , ACCURRENCYNAME , V_DecLimit);
                                    ZeroTrfPosting.Rows.Add(DR1);
                                }
                            }
                        }
                        // In XML, each row becomes a ZEROTRFPOSTING element under HEAD, with one
                        // child per column named after that column. In JSON, the whole DataTable
                        // goes under the ZEROTRFPOSTING key.
                        if(ZeroTrfPosting!=null  && ZeroTrfPosting.Rows.Count>0){
                            if (hashFlag == 0) { 
                                    for(int n1 = 0; n1 <= ZeroTrfPosting.Rows.Count - 1; n1 ++) {

                                        // From here on, eSingleH points at the row element rather
                                        // than at RETMSG.
                                        eSingleH = Sxdoc.CreateElement("ZEROTRFPOSTING");
                                        eWinHms.AppendChild(eSingleH);
                                        for(int j1 = 0; j1 <= ZeroTrfPosting.Columns.Count - 1; j1 ++) {
                                            eSingleV = null;
                                            eSingleV = Sxdoc.CreateElement(ZeroTrfPosting.Columns[j1].ToString().Trim());
                                            eSingleV.InnerText = ZeroTrfPosting.Rows[n1][j1].ToString().Trim();
                                            eSingleH.AppendChild(eSingleV);
                                        }
                                    }
                                }
                                else{
                                    if (hst.Contains("ZEROTRFPOSTING"))hst.Remove("ZEROTRFPOSTING");
                                    hst.Add("ZEROTRFPOSTING", ZeroTrfPosting);
                                }
                        }
                // When no room has a zero tariff, the response holds only the RETMSG values.
                if(hashFlag == 0)
                    return Sxdoc.InnerXml.ToString().Trim();
                else
                    return JsonConvert.SerializeObject(hst);
                
                }catch (Exception ex) {

                    //log errors in a text file on server
                    objCmn.fnCreateTextFile(GetType().Name + "#" + ex.ToString() +
                    ex.InnerException + ex.Message + ex.Source + ex.StackTrace, "TariffPosting");

                    // SqlTransaction.Connection is null once a transaction has been committed or
                    // rolled back, so only a transaction that is still open gets rolled back here.
                    if (sqlTrans != null && sqlTrans.Connection != null) sqlTrans.Rollback();
                    if (sqlconn != null) sqlconn.Close();

                    // The failure response has zero counts and an empty ERRMSG. The details go
                    // only to the log file.
                    if (hashFlag == 0) { 
                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("ERRMSG");
                        eSingleV.InnerText = "";
                        eSingleH.AppendChild(eSingleV);
                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("NOTRFPOSTED");
                        eSingleV.InnerText = "0";
                        eSingleH.AppendChild(eSingleV);
                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("NOPLANPOSTED");
                        eSingleV.InnerText = "0";
                        eSingleH.AppendChild(eSingleV);
                        eSingleV = null;
                        eSingleV = Sxdoc.CreateElement("RETTRFALL");
                        eSingleV.InnerText ="0";
                        eSingleH.AppendChild(eSingleV);
                        return Sxdoc.InnerXml.ToString().Trim();
                    }
                    else
                    { 
                        hst.Add("ERRMSG", "");
                        hst.Add("NOTRFPOSTED", "0");
                        hst.Add("NOPLANPOSTED", "0");
                        hst.Add("RETTRFALL", "0");
                        return JsonConvert.SerializeObject(hst);
                    }
                }
            }

            // After Tariff and Plan Posting all the Complimentary charges will be posted
            private bool fnPostSpAmChrg(string CompId , string UserId, string c_Ac_Dt, bool bSpecific = false, bool bSpecificCmp = false, bool bSpecificGrp = false, string strVal = "")            
            {                
                
                // Posts charges for complimentary guest items held by occupied rooms on c_Ac_Dt,
                // in a transaction of its own on sqlconn. Returns true after the commit and false
                // after any exception. In that case closing the connection discards the
                // uncommitted work.
                string C_CHR_AMT = "";                 
                string GUEST_ITEM_ID = "";                 
                string C_QTY = "";                 
                string C_ID = "";                 
                string C_ROOM_NO = "";                 
                string C_CHR_TRN_NO = "";                 
                string C_Account_Dt = "";
                long C_REG_NO = 0;                 
                long C_RET_CHR_TRN_NO = 0;                 
                string GChrType = "";
                
                string strSQL;                 
                try {
                    // scmd and sqlTrans are replaced here, so the command and transaction of the
                    // main run are no longer referenced.
                    scmd = new SqlCommand();
                    sqlconn.Open();

                    scmd.Connection = sqlconn;
                    sqlTrans = sqlconn.BeginTransaction();
                    scmd.Transaction = sqlTrans;
                    // Active item master rows with their charge type Chr_Ty. They are filtered in
                    // memory for each item below.
                    strSQL = "Select Guest_Item_Id,C_Ind,Chr_Ty from Fo_Guest_Item WHERE COMPANY_ID = '" + CompId + "' AND A_Ind is null";


                    DataTable DtItem = new DataTable();
                    scmd.CommandText = strSQL;
                    SqlDataReader sqDr = scmd.ExecuteReader();
                    DtItem.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 

                    strSQL = "SELECT ROOM_NO, REG_NO FROM FO_ROOM WHERE COMPANY_ID = '" + CompId + "' AND ROOM_STATUS_IND = 'O'";

                    // The three switches default to false, and the call in fnSaveTariffAll passes
                    // none of them, so there the room list is every occupied room.
                    if (bSpecific) {
                        if (bSpecificCmp){
                            strSQL +=" AND REG_NO IN ( SELECT REG_NO FROM FO_CHECKIN WHERE COMPANY_ID = '" + CompId + "' AND STATUS_IND = 1 AND PARTY_ID ='" + strVal + "')";
                        }
                        else if (bSpecificGrp){
                            strSQL += " AND REG_NO IN ( SELECT REG_NO FROM FO_CHECKIN WHERE COMPANY_ID = '" + CompId + "' STATUS_IND = 1 AND D2_NO ='" + strVal + "')";
                        }
                    }
                    strSQL += " ORDER BY REG_NO";

                    

                    DataTable DtRoomNo= new DataTable();
                    scmd.CommandText = strSQL;
                    sqDr = scmd.ExecuteReader();
                    DtRoomNo.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;

                    if (DtRoomNo.Rows.Count > 0) {
                        for(int i = 0; i <= DtRoomNo.Rows.Count - 1; i ++) {
                            // Convert.ToInt64 throws on an empty REG_NO, and the catch then
                            // returns false.
                            C_REG_NO = System.Convert.ToInt64(DtRoomNo.Rows[i]["REG_NO"].ToString().Trim());
                            C_ROOM_NO = DtRoomNo.Rows[i]["ROOM_NO"].ToString().Trim();
                            
                            // The first part selects items still held on the account date: issued
                            // on or before it, not yet returned or returned after it, with I_Qty -
                            // R_Qty above 0 (I_Qty 3 and R_Qty 1 give C_Qty 2). The second part
                            // selects items issued and returned on the account date itself,
                            // charged for the full I_Qty.
                            strSQL = "Select Sr_No, Guest_Item_Id, Chr_Amt, (I_Qty - R_Qty) As C_Qty, C_Id, C_No, L_Dt, I_Dt From Fo_Checkin_Guest_Item  Where Company_Id = '" 
                              + CompId + "' And A_Ind = 'C' And ('" + c_Ac_Dt + "'  >= I_Dt And (R_DT IS NULL OR '" + c_Ac_Dt + "' < R_DT ) ) AND ((I_QTY - R_QTY) > 0) AND REG_NO = " + C_REG_NO;                            
                             strSQL  += " UNION ";   
                            strSQL += " Select Sr_No, Guest_Item_Id, Chr_Amt, I_Qty As C_Qty, C_Id, C_No, L_Dt, I_Dt From Fo_Checkin_Guest_Item  Where Company_Id = '" + CompId + "' And A_Ind = 'C' And ('" + c_Ac_Dt + "' = I_Dt And '" + c_Ac_Dt + "' = R_DT ) AND REG_NO = " + C_REG_NO;


                            DataTable DtCheckin = new DataTable();
                            scmd.CommandText = strSQL;
                            sqDr = scmd.ExecuteReader();
                            DtCheckin.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 

                            for(int j = 0; j <= DtCheckin.Rows.Count - 1; j ++) {
                                C_CHR_AMT = DtCheckin.Rows[j]["CHR_AMT"].ToString().Trim();
                                GUEST_ITEM_ID = DtCheckin.Rows[j]["GUEST_ITEM_ID"].ToString().Trim();
                                C_QTY = DtCheckin.Rows[j]["C_QTY"].ToString().Trim();
                                C_ID = DtCheckin.Rows[j]["C_ID"].ToString().Trim();
                                C_CHR_TRN_NO = DtCheckin.Rows[j]["C_NO"].ToString().Trim();
                                C_Account_Dt = DtCheckin.Rows[j]["L_DT"].ToString().Trim();
                                GChrType = ""; 
                                
                                // DefaultView is shared, so each RowFilter replaces the previous
                                // one. An item missing from the master leaves GChrType empty, and
                                // its row is skipped.
                                DataView dvBReason = DtItem.DefaultView;
                                dvBReason.RowFilter = "Guest_Item_Id ='" + GUEST_ITEM_ID + "'";
                                if (dvBReason.Count > 0) {
                                    GChrType = dvBReason[0]["Chr_Ty"].ToString().Trim();
                                }
                                
                                // Type "D" items are charged on every day they qualify. Type "S"
                                // items are charged only when the issue date I_Dt equals the
                                // account date; an "S" item issued the day before is not charged
                                // again.
                                if ((GChrType == "S") && (System.Convert.ToDateTime(DtCheckin.Rows[j]["I_Dt"]).Date == System.Convert.ToDateTime(c_Ac_Dt).Date) || (GChrType == "D")){
                                    C_RET_CHR_TRN_NO = 0;
                                    // The item row's C_No is passed so fnCreateSpAmnities can find
                                    // the earlier charge. The new charge number comes back in
                                    // C_RET_CHR_TRN_NO.
                                    bool Ret = fnCreateSpAmnities(C_REG_NO, c_Ac_Dt, C_CHR_AMT, GUEST_ITEM_ID, C_QTY, C_ID, C_ROOM_NO, C_CHR_TRN_NO, ref  C_RET_CHR_TRN_NO, scmd , CompId, UserId);

                                    if (Ret == true) {
                                        
                                        // Stores the account date and the new charge number on the
                                        // item row. A false result leaves the row unchanged.
                                        strSQL = "Update FO_CHECKIN_GUEST_ITEM Set L_DT = '" + c_Ac_Dt + "', C_NO = " + C_RET_CHR_TRN_NO + " Where company_id ='" + CompId + "' and Reg_No =" + C_REG_NO + " and Sr_No =" + DtCheckin.Rows[j]["Sr_No"].ToString().Trim() + " and guest_item_id = '" + GUEST_ITEM_ID + "'";


                                        scmd.Connection = sqlconn;
                                        scmd.CommandText = strSQL;
                                        int RowCnt = scmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }
                    sqlTrans.Commit(); sqlconn.Close();
                    return true;
                }catch (Exception ex) {
                    //log errors in a text file on server
                    objCmn.fnCreateTextFile(GetType().Name + "#" + ex.ToString(), "clsTariffPosting");
                    // Only the connection is closed here. With the transaction still open, closing
                    // the connection rolls its work back.
                    if (sqlconn != null) sqlconn.Close();

                    return false;
                }
            }

            /// <summary>
            /// Replaces one complimentary item charge. If an earlier audit-5 'G' charge for the
            /// date still has an unbilled room transaction, that charge is removed; a new
            /// FC_GUEST_CHR row and its FC_ROOM_TRN line are then written with tax. Returns false
            /// without posting when the earlier charge exists but has no unbilled room transaction.
            /// The new charge number is returned through C_RET_CHR_TRN_NO.
            /// </summary>
            private bool fnCreateSpAmnities(long C_REG_NO, string c_Ac_Dt,
                string C_CHR_AMT, string GUEST_ITEM_ID, string C_QTY, string C_ID, string C_ROOM_NO, string C_CHR_TRN_NO, 
                ref  long C_RET_CHR_TRN_NO, SqlCommand scmd ,string CompId,string UserId         )
            {
                clsTaxCalc objTax = new clsTaxCalc(); 
                
                string ssql = string.Empty;
                long CheckIn_Chrg = 0;                
                double C_AMT = 0;
                double C_AMTF = 0;
                double GT_AMT = 0;
                double C_TOT_AMT = 0;
                double ACCURRENCYVAL = 0;                 
                double LMADECLIMIT = 0;
                string ACCURRENCYNAME = "";                 
                string REVENUE_ID = "";
                string TAXT1ID = "";
                string C_PART_TY = "";
                long SNO = 0;
                long CHR_SNO = 0;
                long C_NO = 0;
                bool Path_Flag = false;
                int FRGN_ROUND_OFF_IND_YN = 0;
                int RowCnt = 0;
                Common objRound = new Common();

                // Base currency and decimal limit, read through objCon rather than the
                // transaction's command.
                ssql = "Select ISNULL(Base_Currency_Id,'') AS Base_Currency_Id,ISNULL(Val_Decim_Limit,0) As Val_Decim_Limit from MST_COMPANY Where Company_Id = '" + CompId + "'";
                
                DataTable Dt = objCon.GetDatatable(ssql);

                if (Dt!=null  && Dt.Rows.Count >0)
                {
                    ACCURRENCYNAME = Dt.Rows[0]["Base_Currency_Id"].ToString().Trim();
                    LMADECLIMIT = System.Convert.ToDouble(Dt.Rows[0]["Val_Decim_Limit"].ToString().Trim());
                }

                // The Sale_Conv_Rate of the base currency itself. It becomes ACCURRENCYVAL, which
                // is used for foreign conversion and stored as the charge's rate.
                ssql = "SELECT ISNULL(A.BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(A.VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT, B.Sale_Conv_Rate FROM MST_COMPANY A,MST_CURRENCY B WHERE A.COMPANY_ID = '" + CompId.Trim() + "' and A.Base_Currency_Id = B.Currency_ID";
                
                DataTable Dt2 = objCon.GetDatatable(ssql);
                if(Dt2 != null && Dt2.Rows.Count >0)
                { ACCURRENCYVAL = System.Convert.ToDouble(Dt2.Rows[0]["Sale_Conv_Rate"].ToString().Trim()); }

                // FORN_ROUND_OFF_IND, when not 0, is passed to fnGetRoundOffAmt to round the
                // converted amount.
                ssql = "SELECT ISNULL(FORN_ROUND_OFF_IND,0) AS FORN_ROUND_OFF_IND FROM FO_CONTROL WHERE COMPANY_ID = '" + CompId + "'";
                
                DataTable dt3 = objCon.GetDatatable(ssql);
                if(dt3!=null && dt3.Rows.Count>0)
                {  FRGN_ROUND_OFF_IND_YN = System.Convert.ToInt32(dt3.Rows[0]["FORN_ROUND_OFF_IND"].ToString().Trim()); }

                // Looks for the earlier charge by the C_No kept on the item row, on this date,
                // with audit 5 and status other than 9.
                ssql = "SELECT CHR_TRN_NO FROM FC_GUEST_CHR WHERE COMPANY_ID = '" + CompId + "' AND CHR_TRN_TY_ID = 'G' AND CHR_TRN_NO=" + C_CHR_TRN_NO + " AND AUDIT_IND = 5 AND TRN_DT = '" + c_Ac_Dt + "' AND REG_NO = " + C_REG_NO + " AND STATUS <> 9";
                
                DataTable dt7= new DataTable();
                scmd.CommandText = ssql;
                SqlDataReader sqDr = scmd.ExecuteReader();
                dt7.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;

                if (dt7.Rows.Count > 0) {
                    
                    for(int n = 0; n <= dt7.Rows.Count - 1; n ++) {
                        CheckIn_Chrg = System.Convert.ToInt64(dt7.Rows[n]["Chr_Trn_No"].ToString().Trim());
                        ssql = "Select Count(*) As Cnt From Fc_Room_Trn Where Company_Id = '" + CompId + "' And Reg_No = " + C_REG_NO + " And Ref_Trn_Ty_Id = 'G' And Bill_No Is Null And Ref_Bill_No = " + CheckIn_Chrg;
                        scmd.CommandText = ssql;
                        string v = System.Convert.ToString(scmd.ExecuteScalar());
                        // A count of 0 means the earlier charge has no unbilled room transaction,
                        // for example because it is billed. Nothing is posted for this item.
                        if (System.Convert.ToInt32(v) == 0)
                        {
                            return false;
                        }
                        
                        // The earlier charge's room transactions, guest charge and detail rows are
                        // removed before the new charge is written.
                        ssql = "Delete From Fc_Room_Trn Where Company_Id = '" + CompId + "' And Reg_No = " + C_REG_NO + " And Ref_Trn_Ty_Id = 'G' And Ref_Bill_No = " + CheckIn_Chrg;

                        scmd.Connection = sqlconn;
                        scmd.CommandText = ssql;
                        RowCnt = scmd.ExecuteNonQuery();

                        ssql = "Delete From Fc_Guest_Chr Where Company_Id = '" + CompId + "' And Chr_Trn_Ty_Id = 'G' And Chr_Trn_No = " + CheckIn_Chrg;

                        scmd.Connection = sqlconn;
                        scmd.CommandText = ssql;
                        RowCnt = scmd.ExecuteNonQuery();

                        ssql = "Delete From Fc_Guest_Chr_Det Where Company_Id = '" + CompId + "' And Chr_Trn_Ty_Id = 'G' And Chr_Trn_No = " + CheckIn_Chrg;

                        scmd.Connection = sqlconn;
                        scmd.CommandText = ssql;
                        RowCnt = scmd.ExecuteNonQuery();
                    }
                }
                
                // Amount is rate times quantity: Chr_Amt 250 and C_Qty 2 give 500. Both strings
                // must parse as numbers.
                C_AMT = System.Convert.ToDouble(C_CHR_AMT) * System.Convert.ToDouble(C_QTY);

                // When the item's currency differs from the base currency, C_AMTF is C_AMT times
                // the base currency's rate (500 at 1.5 gives 750) and may then be rounded.
                // Otherwise both amounts are equal.
                if (C_ID != ACCURRENCYNAME) {
                    C_AMTF = C_AMT * ACCURRENCYVAL;
                    if (FRGN_ROUND_OFF_IND_YN != 0) {                         
                        // fnGetRoundOffAmt leaves its result in WHOLEAMT, which replaces C_AMTF.
                        objRound.fnGetRoundOffAmt(C_AMTF, FRGN_ROUND_OFF_IND_YN );
                        C_AMTF = System.Convert.ToDouble(objRound.WHOLEAMT);
                    }
                }
                else {
                    C_AMTF = C_AMT;
                }
                
                // Looks up the item's revenue id, then that revenue's tax structure. Without a
                // structure, GT_AMT stays 0.
                ssql = "SELECT REVENUE_ID FROM FO_GUEST_ITEM WHERE COMPANY_ID = '" + CompId + "' AND GUEST_ITEM_ID = '" + GUEST_ITEM_ID + "'";
                
               
                DataTable dt8 = new DataTable();
                scmd.CommandText = ssql;
                sqDr = scmd.ExecuteReader();
                dt8.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;
                
                 
                REVENUE_ID = "";
                if (dt8.Rows.Count >0) REVENUE_ID = dt8.Rows[0]["REVENUE_ID"].ToString().Trim();
                
                ssql = "SELECT TAX_STRUCTURE_ID FROM FC_REVENUE WHERE COMPANY_ID = '" + CompId + "' AND REVENUE_ID = '" + REVENUE_ID + "'";

                  
                DataTable dt9 = new DataTable();
                scmd.CommandText = ssql;
                sqDr = scmd.ExecuteReader();
                dt9.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;

                TAXT1ID = "";
                if (dt9.Rows.Count > 0) TAXT1ID = dt9.Rows[0]["TAX_STRUCTURE_ID"].ToString().Trim();

                GT_AMT = 0;
                // This first tax call passes 'C' and charge number 0. Its result is added to
                // C_AMTF to form the final amount.
                if (TAXT1ID != "")
                    GT_AMT = objTax.fnTaxCalculation("1" ,sqlconn, scmd,null,null,"G", "C", TAXT1ID, C_AMT, REVENUE_ID, c_Ac_Dt, "FO", 0, C_ROOM_NO, C_REG_NO, null, 0,0,0,false ,0,0,0,"",1,"", 1, "", 0, false, "", 0, 0, 0);

                // For example, 750 plus 90 tax gives a FINAL_AMT of 840.
                C_TOT_AMT = C_AMTF + GT_AMT;

                C_NO = 0;
                ssql = "";

                // The next charge number is TRN_SNO + 1 and the next voucher number is TRN_BILL_NO
                // + 1, so 41 and 17 give 42 and 18. With no counter row, both start at 1.
                ssql = "SELECT TRN_SNO, TRN_BILL_NO FROM FC_TRN_SNO WHERE COMPANY_ID = '" + CompId + "' AND Upper(TRN_TY_ID) = 'G'";
                
                
                DataTable dt10 = new DataTable();
                scmd.CommandText = ssql;
                sqDr = scmd.ExecuteReader();
                dt10.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;

                if (dt10.Rows.Count > 0) {
                    CHR_SNO = System.Convert.ToInt64(dt10.Rows[0]["TRN_SNO"].ToString().Trim()) + 1;
                    if (!string.IsNullOrEmpty( dt10.Rows[0]["TRN_BILL_NO"].ToString().Trim() )) {
                        C_NO = System.Convert.ToInt64(dt10.Rows[0]["TRN_BILL_NO"].ToString().Trim());
                    }
                    else {
                        C_NO = 0;
                 }
                }
                else {
                    CHR_SNO = 1;
                }

                C_NO = C_NO + 1;                
                
                Path_Flag = false;
                ssql = "Select I_Ind,I_No From Fc_Outlet Where Company_Id = '" + CompId + "' And Outlet_Id  = 'FO'";
                
                
                DataTable dt11 = new DataTable();
                scmd.CommandText = ssql;
                sqDr = scmd.ExecuteReader();
                dt11.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;

                // When the FO outlet has I_Ind 1, its I_No counter is advanced and TRN_BILL_NO is
                // left unchanged. The voucher number used below is still C_NO.
                if (dt11.Rows.Count > 0) {
                    if (dt11.Rows[0]["I_Ind"].ToString().Trim() == "1") {
                        
                        ssql = "Update Fc_Outlet Set I_No=I_No+1 Where Company_Id = '" + CompId + "' And Outlet_Id  = 'FO'";

                        scmd.Connection = sqlconn;
                        scmd.CommandText = ssql;
                        RowCnt = scmd.ExecuteNonQuery();
                        Path_Flag = true;
                    }
                }

                // The charge counter is written back inside the transaction, so a rollback
                // restores it as well.
                ssql = "UPDATE FC_TRN_SNO SET TRN_SNO = " + CHR_SNO + " " + "WHERE COMPANY_ID = '" + CompId + "' AND Upper(TRN_TY_ID) = 'G'";

                scmd.Connection = sqlconn;
                scmd.CommandText = ssql;
                RowCnt = scmd.ExecuteNonQuery();

                // Without the outlet counter, the voucher number is saved back to TRN_BILL_NO.
                if (Path_Flag == false) {
   
                    ssql = " UPDATE FC_TRN_SNO SET TRN_BILL_NO = " + C_NO + " " + "WHERE COMPANY_ID = '" + CompId + "' AND Upper(TRN_TY_ID) = 'G'";

                    scmd.Connection = sqlconn;
                    scmd.CommandText = ssql;
                    RowCnt = scmd.ExecuteNonQuery();
                }

                ssql = "select REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '" + CompId.Trim() + "'" + " and revenue_id = '" + REVENUE_ID + "'";
                
                scmd.CommandText = ssql;
                // ExecuteScalar returns null for an unknown revenue, and Convert.ToString turns
                // that into an empty name.
                C_PART_TY = System.Convert.ToString(scmd.ExecuteScalar());

                // TRN_TM is the current time as HH.mm, taken in the company offset when glbalTm is
                // set: 21:47:05 becomes 21.47.
                ssql = "INSERT INTO FC_GUEST_CHR(COMPANY_ID,CHR_TRN_TY_ID,CHR_TRN_NO,TRN_DT,TRN_TM,OUTLET_ID,REVENUE_ID,REVENUE_NM,ROOM_NO,REG_NO,VOUCHER_NO,VOUCHER_DT,CHR_FORN_AMT,CHR_CURRENCY_ID,CHR_CONV_RATE,NARRATION,AMT,FINAL_AMT,STATUS,HS_BOY,AUDIT_IND,UPDATE_BY,UPDATE_DT) " + "VALUES('" + CompId + "','G'," + CHR_SNO + ",'" + c_Ac_Dt + "',REPLACE(SUBSTRING(CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')") + ",108),1,5),':','.'),'FO','" + REVENUE_ID + "','" + C_PART_TY + "','" + C_ROOM_NO + "'," + C_REG_NO + "," + C_NO + ",'" + c_Ac_Dt + "',";
                // CHR_FORN_AMT holds the unconverted amount only for a foreign item. Base-currency
                // items store Null.
                if (C_ID != ACCURRENCYNAME) {
                    ssql = ssql + C_AMT + ",";
                }
                else {
                    ssql += "Null,";
                }

                // Amounts are rounded to VAL_DECIM_LIMIT places and written with the ".00" format,
                // so 1234.5 becomes 1234.50. STATUS 1 and AUDIT_IND 5 mark the row, which lets the
                // lookup above find and replace it on the next run.
                ssql = ssql + "'" + C_ID + "'," + ACCURRENCYVAL + ",'SPL AMINITIES AUTO POSTING.'," + Math.Round(C_AMTF, System.Convert.ToInt16(LMADECLIMIT)).ToString(".00").Trim() + "," +
                     Math.Round(C_TOT_AMT, System.Convert.ToInt16(LMADECLIMIT)).ToString(".00").Trim() + ",1,Null,5,'" + UserId.Replace("'", "''") + "'," + (glbalTm.Trim() == "" ? "GETDATE()" : "(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,108),8)") + ")";

                scmd.Connection = sqlconn;
                scmd.CommandText = ssql;
                RowCnt = scmd.ExecuteNonQuery();

                // The room transaction's serial is the registration's highest SNO plus 1, so 7
                // gives 8.
                ssql = "SELECT ISNULL(MAX(SNO),0) + 1 FROM FC_ROOM_TRN WHERE COMPANY_ID = '" + CompId + "' AND REG_NO = " + C_REG_NO;

                scmd.CommandText = ssql;

                SNO = System.Convert.ToInt64(scmd.ExecuteScalar());

                // Debit line (DRCR_IND 1, TRN_IND 'C') that points back to the charge through
                // REF_TRN_TY_ID 'G' and REF_BILL_NO equal to CHR_SNO, with REF_NO set to the
                // voucher number.
                ssql = "INSERT INTO FC_ROOM_TRN(COMPANY_ID,REG_NO,SNO,SPLIT_SNO,ROOM_NO,TRN_DT,TRN_IND," + "OUTLET_ID,REVENUE_ID,REVENUE_NM," + "FORN_AMT,CURRENCY_ID,CONV_RATE,DRCR_IND,AMT,REF_TRN_TY_ID,REF_BILL_NO,SPLIT_BILL_SNO,REF_NO,TAX_ID,UPDATE_BY,UPDATE_DT) " + "VALUES('" + CompId + "'," + C_REG_NO + "," + SNO + ",0,'" + C_ROOM_NO + "','" + c_Ac_Dt + "','C','FO','" + REVENUE_ID + "','" + C_PART_TY + "',";
                if (C_ID != ACCURRENCYNAME) {
                    ssql = ssql + C_AMT + ",";
                }
                else {
                    ssql += "Null,";
                }
                ssql = ssql + "'" + C_ID + "'," + ACCURRENCYVAL + ",1," + Math.Round( C_AMTF, System.Convert.ToInt16(LMADECLIMIT) ).ToString(".00").Trim() + ",'G'," + CHR_SNO + ",1," + C_NO + ",'" + REVENUE_ID + "','" + UserId.Replace("'", "''") + "'," + (glbalTm.Trim() == "" ? "GETDATE()" : "(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,108),8)") + ")"; 

                scmd.Connection = sqlconn;
                scmd.CommandText = ssql;
                RowCnt = scmd.ExecuteNonQuery();

                // Second tax call, with 'F' and the new charge number. It is made only for a
                // positive amount with a tax structure.
                if (C_AMTF > 0 && TAXT1ID!="") {
                    
                     GT_AMT = objTax.fnTaxCalculation("1", sqlconn, scmd, null, null, "G", "F", TAXT1ID, C_AMTF, REVENUE_ID, c_Ac_Dt, "FO", CHR_SNO, C_ROOM_NO, C_REG_NO, null, 0, 0, 0, false, 0, 0, 0, "", 1, "", 1, "", 0, false, "", 0, 0, 0);
                }
                else {
                      GT_AMT = 0;
                }

                C_RET_CHR_TRN_NO = CHR_SNO;

                 return true;
            }
            /// <summary>
            /// Sets FO_CHECKIN.Plan_Chr_Dt for a registration that got no plan posting. The value
            /// comes from the company's Def_Tariff_Chrg_Id rule, the arrival and the current time.
            /// Runs on scmd, so it joins whatever transaction scmd carries.
            /// </summary>
            public void prcUpdateFoCheckin(string CompId, long C_REG_NO, string C_ROOM_NO, string C_Account_Dt)
            {
                string Plan_Charges_Def_Chkin = "";
                string Plan_Charges_Time = "";
                string Arrival_Date = ""; string Arrival_Time = "";
                string CHECKOUT_TIME = ""; string CURDT = ""; string CURTM = ""; string CURDTTM = "";
                int TimeDiff1 = 0; int crtDiff_ = 0;

                SqlDataReader sqDr = null;


                string m_SQLCommand;
                // Returns the current date (dd/MM/yyyy), the time (HH:mm, since SUBSTRING from
                // position 0 for 6 yields five characters) and the date-time (mm/dd/yyyy
                // HH:mm:ss), in the company offset when glbalTm is set.
                m_SQLCommand = "Select Def_Tariff_Chrg_Id,CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')") + ",103) AS CURDT,SUBSTRING(CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')") + ",108),0,6) AS CURTM, CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')") + ",101) + ' ' + LEFT(CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')") + ",108),8) AS CURDTTM from FO_CONTROL Where Company_Id = '" + CompId.Trim() + "'";

                DataTable DT = new DataTable();
                scmd.CommandText = m_SQLCommand;
                sqDr = scmd.ExecuteReader();
                DT.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;

                if (DT!=null && DT.Rows.Count > 0){
                    if (DT.Rows[0]["Def_Tariff_Chrg_Id"].ToString().Trim() != "") Plan_Charges_Def_Chkin = DT.Rows[0]["Def_Tariff_Chrg_Id"].ToString().Trim(); else Plan_Charges_Def_Chkin = "";
                    CURDT = DT.Rows[0]["CURDT"].ToString().Trim();
                    CURTM = DT.Rows[0]["CURTM"].ToString().Trim();
                    CURDTTM = DT.Rows[0]["CURDTTM"].ToString().Trim();
                }
                // Checkout hour for each rule: E 11:00, U 13:00, Q 14:00, R 15:00. Any other
                // value, including N, gets 12:00.
                if (Plan_Charges_Def_Chkin == "E") CHECKOUT_TIME = "11:00"; else if (Plan_Charges_Def_Chkin == "Q") CHECKOUT_TIME = "14:00"; else if (Plan_Charges_Def_Chkin == "R") CHECKOUT_TIME = "15:00"; else if (Plan_Charges_Def_Chkin == "U") CHECKOUT_TIME = "13:00"; else CHECKOUT_TIME = "12:00";

                m_SQLCommand = "Select CONVERT(VARCHAR,ARRIVAL_DT,103) AS ARRIVAL_DT, ARRIVAL_TM From FO_CHECKIN Where Company_Id = '" + CompId.Trim() + "' And Reg_No = " + C_REG_NO;

                DataTable DT2 = new DataTable();
                scmd.CommandText = m_SQLCommand;
                sqDr = scmd.ExecuteReader();
                DT2.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null; 
                if (DT2!=null && DT2.Rows.Count >0){
                    Arrival_Date = DT2.Rows[0]["ARRIVAL_DT"].ToString().Trim();
                    Arrival_Time = DT2.Rows[0]["ARRIVAL_TM"].ToString().Trim();
                }

                // For rules E, N, Q, R and U, times become decimals by swapping ':' for '.', so
                // 10:45 becomes 10.45 and comparisons are between hour.minute numbers.
                if (Plan_Charges_Def_Chkin == "E" || Plan_Charges_Def_Chkin == "N" || Plan_Charges_Def_Chkin == "Q" || Plan_Charges_Def_Chkin == "R" || Plan_Charges_Def_Chkin == "U")
                {
                    double chkInTime = 0, chkOutTime = 0, cTime = 0, TimeDiff = 0;

                    if (Arrival_Time != "") chkInTime = System.Convert.ToDouble(Arrival_Time.Replace(':', '.'));
                    
                    if (CHECKOUT_TIME != "") {
                        if (CHECKOUT_TIME.Contains(":")) chkOutTime = System.Convert.ToDouble(CHECKOUT_TIME.Replace(':', '.')); else chkOutTime = System.Convert.ToDouble(CHECKOUT_TIME);
                    }
                    // CURTM is never empty when the FO_CONTROL row exists; without that row, the
                    // conversion of an empty string throws.
                    cTime = System.Convert.ToDouble(CURTM.Trim().Replace(':', '.'));

                    // Guest arrived on the account date: the plan date stays on the account date
                    // (crtDiff_ 0) only when arrival is before checkout, checkout is before now,
                    // and the arrival is today. Arrival 10.30, checkout 14.00 and now 16.00 on the
                    // same day qualify. Any other case moves it to the next day.
                    if (wsInit.csDate.wFormatDate(Arrival_Date, wsInit.csDate.wDateFormat.wMMDDYYY, true) == C_Account_Dt)
                    {
                        m_SQLCommand = "SELECT DATEDIFF(\"d\",'" + wsInit.csDate.wFormatDate(CURDT, wsInit.csDate.wDateFormat.wMMDDYYY, true) + "','" + C_Account_Dt + "') AS CURRDIFFDATE";

                        DataTable tblDiffHours = new DataTable();
                        scmd.CommandText = m_SQLCommand;
                        sqDr = scmd.ExecuteReader();
                        tblDiffHours.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;

                        
                        if (tblDiffHours!=null && tblDiffHours.Rows.Count >0)
                        {
                            TimeDiff = System.Convert.ToDouble(tblDiffHours.Rows[0]["CURRDIFFDATE"].ToString().Trim());
                        }

                        if ((chkInTime + TimeDiff1) < chkOutTime && chkOutTime + TimeDiff1 < cTime && Arrival_Date == CURDT)
                        {
                            crtDiff_ = 0;
                        }
                        else if ((chkInTime + TimeDiff1) < chkOutTime)
                        {
                            crtDiff_ = 1;
                        }
                        else
                        {
                            crtDiff_ = 1;
                        }
                    }
                    else
                    {
                        // Stay began earlier: the plan date stays on the account date only when
                        // that date is today and now is before checkout, for example 09.15 against
                        // 12.00.
                        if (C_Account_Dt == wsInit.csDate.wFormatDate(CURDT, wsInit.csDate.wDateFormat.wMMDDYYY, true) && cTime < TimeDiff1 + chkOutTime)
                        {
                            crtDiff_ = 0;
                        }
                        else
                        {
                            crtDiff_ = 1;
                        }
                    }
                }

                // Logic for checking the next day plan charging
                if (Plan_Charges_Def_Chkin == "H") {
                    // Rule H: the day after the account date, at the arrival time.
                    m_SQLCommand = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY,1,'"+ C_Account_Dt  +"'),101) AS CURDT";

                    DataTable tblNextDay = new DataTable();
                    scmd.CommandText = m_SQLCommand;
                    sqDr = scmd.ExecuteReader();
                    tblNextDay.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;

                    if (tblNextDay!=null && tblNextDay.Rows.Count >0)
                    {
                        Plan_Charges_Time = tblNextDay.Rows[0]["CURDT"].ToString().Trim();
                    }

                    Plan_Charges_Time = Plan_Charges_Time + " " + Arrival_Time;
                }
                else if (Plan_Charges_Def_Chkin == "E" || Plan_Charges_Def_Chkin == "N" || Plan_Charges_Def_Chkin == "Q" || Plan_Charges_Def_Chkin == "R" || Plan_Charges_Def_Chkin == "U"){
                    // crtDiff_ 1 takes the day after the account date, and 0 keeps the account
                    // date.
                    if (crtDiff_ == 1){
                        // Next Day plan charging time
                        m_SQLCommand = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY,1,'" + C_Account_Dt + "'),101) AS CURDT";

                        DataTable tblNextDay = new DataTable();
                        scmd.CommandText = m_SQLCommand;
                        sqDr = scmd.ExecuteReader();
                        tblNextDay.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;
                        
                        if(tblNextDay!=null &&  tblNextDay.Rows.Count >0){
                            Plan_Charges_Time = tblNextDay.Rows[0]["CURDT"].ToString().Trim();
                        }
                    }
                    else{
                        Plan_Charges_Time = C_Account_Dt;
                    }
                    string CheckOutTime = "";
                    // The checkout hour is appended in HH:mm form. Rule Q with crtDiff_ 1, for
                    // example, gives the next day followed by 14:00.
                    if (CHECKOUT_TIME.Contains(".")) CheckOutTime = CHECKOUT_TIME.Replace('.' , ':');else CheckOutTime = CHECKOUT_TIME;
                    Plan_Charges_Time = Plan_Charges_Time + " " + CheckOutTime;
                }

                 // For any rule other than H, E, N, Q, R or U, Plan_Charges_Time is still empty
                 // and this writes an empty string.
                 m_SQLCommand = "update FO_CHECKIN set Plan_Chr_Dt = '" + Plan_Charges_Time  + "' where Company_Id = '" + CompId.Trim() + "' And Reg_No = " + C_REG_NO ;

                scmd.Connection = sqlconn;
                scmd.CommandText = m_SQLCommand;
                int j = scmd.ExecuteNonQuery();

            }
  
            /// <summary>
            /// Builds the complimentary guest-type list from the ids of 'G' type entries with
            /// Tariff_Appl_Ind 1. Each id is wrapped in single quotes and the ids are joined by
            /// commas, so two ids give 'X','Y'. Blank ids are skipped.
            /// </summary>
            private string prcCheckComplimentary(string CompId)
            {
                string CheckCompIds = "";

                string Strsql = "Select Guest_Inform_Id From FO_Guest_Inform Where Company_ID = '" + CompId.Trim() + "' And Guest_Inform_Ty_Id = 'G' And Tariff_Appl_Ind = 1";
                DataTable dt = objCon.GetDatatable(Strsql);
                if (dt!=null  && dt.Rows.Count >0)
                {
                    for(int i = 0; i <= dt.Rows.Count - 1; i ++) {
                        if (dt.Rows[i]["Guest_Inform_Id"].ToString().Trim() != "")
                        {
                            if (CheckCompIds == "") CheckCompIds = "'" + dt.Rows[i]["Guest_Inform_Id"].ToString().Trim() + "'";
                            else CheckCompIds = CheckCompIds + ",'" + dt.Rows[i]["Guest_Inform_Id"].ToString().Trim() + "'";
                        } 
                    }
                }
                 
                return CheckCompIds;
            }
            
           /// <summary>
           /// Returns the open account date as dd/MM/yyyy: CUR_DT when AUDIT_IND is 5, CUR_DT plus
           /// one day when it is 1, and an empty string for any other value or a missing row.
           /// </summary>
           public string Account_Dt(string CompId)
            {
                string functionReturnValue = "";

                    DataTable tblAccDt = new DataTable();
                    string dtAuditInd ="" ;
                    string SSQL1 = "SELECT CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT, AUDIT_IND FROM FO_CONTROL WHERE COMPANY_ID = '" + CompId + "'";

                    tblAccDt = objCon.GetDatatable (SSQL1);

                if(tblAccDt != null && tblAccDt.Rows.Count >0)
                {
                    if (tblAccDt.Rows[0]["AUDIT_IND"].ToString().Trim() == "5") dtAuditInd = tblAccDt.Rows[0]["CUR_DT"].ToString().Trim(); else if (tblAccDt.Rows[0]["AUDIT_IND"].ToString().Trim() == "1")
                        {

                        dtAuditInd = tblAccDt.Rows[0]["CUR_DT"].ToString().Trim();
                        // The day is added in SQL after converting to mm/dd/yyyy, so a month or
                        // year end rolls over to the right date.
                        SSQL1 = "SELECT Convert(Varchar(10), DATEADD(DAY,1,'"+ csDate.wFormatDate( dtAuditInd , csDate.wDateFormat.wMMDDYYY) + "'),103) AS TODAY";
                        DataTable Dt11 = objCon.GetDatatable(SSQL1);
                        if (Dt11!=null && Dt11.Rows.Count >0)
                        {
                            dtAuditInd = Dt11.Rows[0]["TODAY"].ToString().Trim();
                        }
                    }
                     
                }
                functionReturnValue =dtAuditInd;
                 
                return functionReturnValue;
            }
           /// <summary>
           /// Today's date in the company offset: "D" gives dd/MM/yyyy (style 103) and any other
           /// Fmt gives mm/dd/yyyy (style 101). GETDATE() on the server is used when glbalTm is
           /// empty.
           /// </summary>
           public string GetCurDtOnly(string Fmt , string CompId)
           {
               string sysTM ="";
               
               if (Fmt == "D") { sysTM = (glbalTm.Trim() == "" ? "SELECT CONVERT(VARCHAR,GETDATE(),103) AS CURDT" : "SELECT CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "'),103) AS CURDT"); }
               else{ sysTM =(glbalTm.Trim() == "" ? "SELECT CONVERT(VARCHAR,GETDATE(),101) AS CURDT" : "SELECT CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "'),101) AS CURDT"); }
               
               string r = objCon.Getstringvalue(sysTM);
               return r.Trim();
           }
           /// <summary>
           /// Current date-time as mm/dd/yyyy HH:mm:ss. It is the end point of the posting-time
           /// DATEDIFF checks.
           /// </summary>
           public string GetCurDt()
           {
               string sysTM = (glbalTm.Trim() == "" ? "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),108) AS CURDT" : "SELECT  (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,108),8)  AS CURDT");
               
               string r = objCon.Getstringvalue(sysTM);
               return r.ToString().Trim();
           }

           /// <summary>
           /// True when AAFO0M0543 has a row for the company, account date, registration and
           /// transaction type. With Istrans "Y" it reads through scmd, which must then sit on an
           /// open connection with its transaction; otherwise it reads through objCon.
           /// </summary>
           public bool fnChkChrgIsTrsfd(string CompId , string pADt, long pRegNo, string pTrnTy ,string Istrans)
           {
               bool functionReturnValue = false;

               SqlDataReader sqDr = null;

               string StrSql = "Select company_id from AAFO0M0543 Where Company_Id = '" + CompId.Trim() + "' and A_Dt ='" + pADt + "' and R_No =" + pRegNo + " and Trn_Ty ='" + pTrnTy + "'";

               DataTable DT = new DataTable();
               if (Istrans == "Y")
               {
                   scmd.CommandText = StrSql;
                   sqDr = scmd.ExecuteReader();
                   DT.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;
               }
               else{
                   DT = objCon.GetDatatable(StrSql);
               }
                if (DT!=null && DT.Rows.Count >0)
                    functionReturnValue = true;
               
               return functionReturnValue;
           }

           /// <summary>
           /// Recomputes the balance of register pPmNo in FO_PM_C as debits (DrCr_Ind 1) minus
           /// credits (DrCr_Ind 2) from AAFO0M0080, so 1500 - 400 gives 1100. IsTrn "N" runs on the
           /// passed scmd inside its transaction; other values use objTrn.
           /// </summary>
           private void prcCalcPayMasterChrAmt(long pPmNo, string IsTrn, SqlCommand scmd = null , string CompId =  "")
           {
            
            double DRAmt = 0, CRAmt = 0, ChrAmt = 0;
            string   SSQL = "";
            


            SSQL = "Select Sum(Amt) As DRAmt from AAFO0M0080 Where Company_Id = '" + CompId + "' and DrCr_Ind = 1 and Reg_No ="  +  pPmNo;

            DataTable DT1 = new DataTable();
            SqlDataReader sqDr = null;
            if (IsTrn == "N")
            {
                scmd.CommandText = SSQL;
                sqDr = scmd.ExecuteReader();
                DT1.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;
            }
            else
            {
                DT1 = objTrn.GetDataTable(SSQL);
            }



            if (DT1!=null && DT1.Rows.Count >0){
                 
                     // A null Sum comes back as an empty string, which leaves that side at 0.
                     if (DT1.Rows[0]["DRAmt"].ToString().Trim() !="") DRAmt = System.Convert.ToDouble( DT1.Rows[0]["DRAmt"].ToString().Trim());
                 
            }

            SSQL = "Select Sum(Amt) As CRAmt from AAFO0M0080 Where Company_Id = '" + CompId +  "' and DrCr_Ind = 2 and Reg_No =" + pPmNo;

            DataTable DT2 = new DataTable();
            if (IsTrn == "N") {
                scmd.CommandText = SSQL;
                sqDr = scmd.ExecuteReader();
                DT2.Load(sqDr); sqDr.Close(); sqDr.Dispose(); sqDr = null;
            }
            else{
                DT2 =  objTrn.GetDataTable(SSQL);
            }
            if (DT2!=null &&DT2.Rows.Count>0)
            {
                if (DT2.Rows[0]["CRAmt"].ToString().Trim() != "" ) CRAmt = System.Convert.ToDouble(DT2.Rows[0]["CRAmt"].ToString().Trim());
            }
            ChrAmt = DRAmt - CRAmt;

            // Overwrites Chr_Amt with the balance for the row whose Pm_No is pPmNo.
            SSQL = "Update FO_PM_C set Chr_Amt =" + ChrAmt + " Where Company_Id = '" + CompId + "' and Pm_No = " + pPmNo;

            

            if (IsTrn == "N") {
                scmd.Connection = sqlconn;
                scmd.CommandText = SSQL;
                int r = scmd.ExecuteNonQuery();

            }
            else{
                string r = objTrn.ExecuteQry(SSQL);
            }
          }
            
            #endregion

            #region "Variable & Object Declarations"

                /// <summary>
                /// Shared helper that holds the user, company and connection string, and writes the
                /// error log.
                /// </summary>
                Common objCmn = new Common();
                ClsDataBaseLog objLog = new ClsDataBaseLog();

                /// <summary>
                /// Supplies the company time offset and the GMT expressions read at the start of
                /// fnSaveTariffAll.
                /// </summary>
                GreenwichMeanTime clsGMT = new GreenwichMeanTime();

                /// <summary>
                /// Response document. Each fnSaveTariffAll call clears and rebuilds it, so one
                /// instance serves one call at a time.
                /// </summary>
                XmlDocument Sxdoc = new XmlDocument();
                XmlElement SxFoGst = null;
                XmlElement Sxhead = null;
                XmlElement Sxelem = null;

                /// <summary>
                /// The HEAD element; ZEROTRFPOSTING rows are appended to it.
                /// </summary>
                XmlElement eWinHms = null;

                /// <summary>
                /// Connection for the posting transactions. It is opened once for the rooms and,
                /// when the complimentary posting runs, once more for the items.
                /// </summary>
                SqlConnection sqlconn = null;
                /// <summary>
                /// Command shared by every transactional read and write, and handed to the posting
                /// classes.
                /// </summary>
                SqlCommand scmd = null;
                SqlDataAdapter sda = null;

                /// <summary>
                /// Current transaction. fnPostSpAmChrg replaces it, and the catch of
                /// fnSaveTariffAll rolls it back if it is still open.
                /// </summary>
                SqlTransaction sqlTrans = null;

                /// <summary>
                /// Company time offset passed to SWITCHOFFSET. An empty value means server time
                /// through GETDATE().
                /// </summary>
                string glbalTm = string.Empty; 
                string GMTCurDtTm = string.Empty; 
                string GMTCurDt = string.Empty; 
                string Error = string.Empty; 

              #endregion
              
            }
    }
