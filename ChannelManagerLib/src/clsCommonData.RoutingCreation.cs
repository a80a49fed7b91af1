/*
 * Builds the billing routing for a reservation. All statements run on the single SqlCommand the
 * caller passes in, so they share its connection and any transaction attached to it.
 * fnCreateRouting reads two per-company indicators and serializes the whole Routing object to
 * JSON. It hands that text to the helpers, which re-parse its Split array into a DataTable and
 * take guest and user details from the first row. Each helper gets a timestamp from a SQL
 * expression, replaces the reservation's FO_BS_RES rows, sets FO_RESERVE.BS to the number of
 * routes written and records an audit through fnCreateRoutingAudit.
 */
#region <<USING>> system_includes (ArrayList,Collections...)
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WinMail;
#endregion
namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        #region Start_Routing Creation
        /// <summary>
        /// Picks which routing to write from the NN_IND indicator and the number of split rows sent
        /// in. Writes nothing when NN_IND is anything other than "1" or "2". The reservation number
        /// and second number are passed on to the helpers as text.
        /// </summary>
        public void fnCreateRouting(Routing objRouting, SqlCommand cmdTran, string crCompanyID, long wsPmrno, string wsPmEno)
        {
            try
            {
                List<Splits> splitDetails = objRouting.Split;
                List<Route> routeDetails = objRouting.Route;
                // The split list is serialized here only so that it can be turned into a DataTable
                // below and have its rows counted.
                string jsonSplitData = JsonConvert.SerializeObject(splitDetails);

                string strMsg = "";
                string Defaultcompany = "";
                string CreateRoutingBy_AO_Apply = "";
                string roomCompany = "";
                string RomCompLinkId = "";
                string Sql = "";
                string routingData = "";

                #region Call Route Alocation Policy on Reservation

                // ISNULL turns a NULL column into 0. If no row exists, ExecuteScalar returns null
                // and Convert.ToString gives "", which matches neither "1" nor "2".
                Sql = "SELECT ISNULL(NN_IND,0) NN_IND FROM FO_CONT (NOLOCK) WHERE COMPANY_ID='" + fnSqlEsc(crCompanyID) + "'";
                cmdTran.CommandText = Sql;
                roomCompany = Convert.ToString(cmdTran.ExecuteScalar());

                // C20_IND = "1" is the extra condition for the company route in the empty-split
                // branch.
                Sql = "SELECT ISNULL(C20_IND,0) C20_IND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID='" + fnSqlEsc(crCompanyID) + "'";
                cmdTran.CommandText = Sql;
                RomCompLinkId = Convert.ToString(cmdTran.ExecuteScalar());
                // The helpers receive this full JSON text, not the list. They read its "Split"
                // property, so that property name must survive serialization.
                routingData = JsonConvert.SerializeObject(objRouting);


                if (objRouting != null)
                {
                    List<Splits> dtSplit = splitDetails;
                    DataTable dt = new DataTable();

                    if (roomCompany == "1" || roomCompany == "2")
                    {
                        // A JSON array of split objects becomes one DataTable row per split, so an
                        // empty list gives zero rows.
                        dt = JsonConvert.DeserializeObject<DataTable>(jsonSplitData);
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            // The company route is tried only when this flag holds text and
                            // RomCompLinkId is "1". When it succeeds, strMsg becomes "1" and the
                            // default route below is skipped.
                            if (CreateRoutingBy_AO_Apply != "")
                            {
                                if (RomCompLinkId == "1")
                                {
                                    strMsg = fnCreateCompanyRoute(crCompanyID, cmdTran, wsPmrno.ToString(), wsPmEno.ToString(), routingData);

                                }
                            }

                            if (strMsg == "")
                            {
                                // fnCreateDefaultRoute returns "1" on success and throws
                                // otherwise, so the following call runs only if it returned "".
                                Defaultcompany = fnCreateDefaultRoute(crCompanyID, cmdTran, wsPmrno.ToString(), wsPmEno.ToString(), routingData);
                                if (Defaultcompany == "")
                                    fnCreateRoute(crCompanyID, cmdTran, wsPmrno.ToString(), wsPmEno.ToString(), routingData);
                            }
                        }
                        else
                        {
                            // When splits were supplied, the single guest route is written.
                            Defaultcompany = fnCreateDefaultRoute(crCompanyID, cmdTran, wsPmrno.ToString(), wsPmEno.ToString(), routingData);
                        }
                    }
                }
                #endregion Call Route Alocation Policy on Reservation
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Replaces the reservation's routing with two routes, guest (type G, settlement 1) and
        /// company (type C, settlement 3). It also writes one split row pointing at a revenue id.
        /// Guest, party and date values come from the first split row of RoutingData. Returns "1"
        /// on success; any failure is rethrown with the original exception's full text as the
        /// message.
        /// </summary>
        private string fnCreateCompanyRoute(string CompanyId, SqlCommand objTrn, string ResNo, string r_no, string RoutingData)
        {
            string strrtMsg = "";
            try
            {
                string Sql = "";

                JObject jObject = JObject.Parse(RoutingData);
                JToken jUser = jObject["Split"];
                DataTable dt_Split = new DataTable();
                dt_Split = JsonConvert.DeserializeObject<DataTable>(jUser.ToString());

                string UserId = "";
                string BsNm = "";
                string CompNm = "";
                string Title = "";
                string pId = "";
                string ArrivalDate = "";
                string DepartureDate = "";
                string FName = "";
                string LName = "";
                // Only row 0 is read, so the Split array needs at least one element carrying these
                // columns.
                string GID = dt_Split.Rows[0]["GID"].ToString().Trim();
                FName = dt_Split.Rows[0]["FirstName"].ToString().Trim();
                LName = dt_Split.Rows[0]["LastName"].ToString().Trim();
                Title = dt_Split.Rows[0]["Title"].ToString().Trim();


                CompNm = dt_Split.Rows[0]["CompNm"].ToString().Trim();
                pId = dt_Split.Rows[0]["PartyId"].ToString().Trim();
                ArrivalDate = dt_Split.Rows[0]["ArrivalDate"].ToString().Trim();
                DepartureDate = dt_Split.Rows[0]["DepartureDate"].ToString().Trim();
                UserId = dt_Split.Rows[0]["UserId"].ToString().Trim();
                string Loc_Cd = "";
                string RmExColor = "";
                #region Get Global Time
                string strGlbTime = "";
                string strRecordFilter = "";
                CommonFunction.GreenwichMeanTime objsql = new CommonFunction.GreenwichMeanTime();
                // The GMT helper produces a SQL expression. Running it as "SELECT <expression>"
                // returns the timestamp text used for every created and updated date written
                // below.
                strRecordFilter = objsql.fnGetGMTTime(CompanyId, Loc_Cd, "1");
                strRecordFilter = objsql.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.GMT_DT, strRecordFilter, ref RmExColor);
                Sql = "SELECT " + strRecordFilter;
                objTrn.CommandText = Sql;
                strGlbTime = Convert.ToString(objTrn.ExecuteScalar());
                #endregion Get Global Time
                // For LastName "Doe" and FirstName "John" this gives "Doe , John".
                string GuestNm = LName + " , " + FName;
                // A missing revenue id stops the method before any routing table is touched.
                string znCompId = fnGetRevId(0, CompanyId, pId, objTrn);
                if (znCompId == "")
                {
                    throw new Exception("Error:- Routing Revenue Id not available.");
                }

                #region Save the route
                // The parsed split table is replaced by an in-memory two-row table. It is used
                // only to feed the audit and to count routes for FO_RESERVE.BS. Columns left unset
                // hold DBNull, which ToString turns into "".
                dt_Split = new DataTable();
                dt_Split.Columns.Add("Split");
                dt_Split.Columns.Add("Extensions");
                dt_Split.Columns.Add("Type");
                dt_Split.Columns.Add("Bill_Name");
                dt_Split.Columns.Add("Settlement");
                dt_Split.Columns.Add("Add1");
                dt_Split.Columns.Add("Add2");
                dt_Split.Columns.Add("Add3");
                dt_Split.Columns.Add("Add4");
                dt_Split.Columns.Add("PostCd");
                dt_Split.Columns.Add("PartyId");
                dt_Split.Columns.Add("GId");
                dt_Split.Columns.Add("Guest_Sno");
                dt_Split.Columns.Add("Trv_Agent");
                dt_Split.Columns.Add("SrcId");
                dt_Split.Columns.Add("RoomNo");


                for (int i = 0; i < 2; i++)
                {
                    DataRow drRoute = dt_Split.NewRow();
                    if (i == 0) drRoute["Bill_Name"] = GuestNm;
                    else drRoute["Bill_Name"] = CompNm;

                    if (i == 0) drRoute["Type"] = "G";
                    else drRoute["Type"] = "C";

                    if (i == 0) drRoute["Settlement"] = "1";
                    else drRoute["Settlement"] = "3";

                    dt_Split.Rows.Add(drRoute);
                }

                #region Remove originally created Audit
                // Drops the AAFO0M0056 rows whose U_DT matches the current split S_NO 1. The copy
                // that follows then holds the present AAFO0M0055 rows once, not twice.
                Sql = "DELETE FROM AAFO0M0056 WHERE COMPANY_ID = '" + fnSqlEsc(CompanyId) +
                    "' AND REG_NO = " + ResNo + " AND U_DT =( SELECT U_DT " +
                    "FROM AAFO0M0055 WHERE COMPANY_ID = '" + fnSqlEsc(CompanyId) +
                    "' AND REG_NO = " + ResNo + " AND S_NO=1)";
                objTrn.CommandText = Sql;
                objTrn.ExecuteNonQuery();
                #endregion
                #region Copy to audit
                // SELECT * depends on AAFO0M0056 having the same column order as AAFO0M0055.
                Sql = "INSERT INTO AAFO0M0056 SELECT * FROM AAFO0M0055 WHERE COMPANY_ID = '" + fnSqlEsc(CompanyId) +
                    "' AND REG_NO = " + ResNo;
                objTrn.CommandText = Sql;
                objTrn.ExecuteNonQuery();
                #endregion

                #region Insert routing Audits
                // The audit runs while the old rows still exist but records the two new routes,
                // both under one new audit SNO.
                fnCreateRoutingAudit(CompanyId, UserId, ResNo.ToString(), dt_Split, objTrn, strGlbTime);
                #endregion

                #region Remove Routings
                // ResNo is inserted without quotes, so it must be numeric text.
                Sql = "DELETE FROM FO_BS_RES WHERE COMPANY_ID='" + fnSqlEsc(CompanyId) + "' AND REG_NO=" + ResNo;
                objTrn.CommandText = Sql;
                objTrn.ExecuteNonQuery();
                Sql = "DELETE FROM AAFO0M0055 WHERE COMPANY_ID='" + fnSqlEsc(CompanyId) + "' AND REG_NO=" + ResNo;
                objTrn.CommandText = Sql;
                objTrn.ExecuteNonQuery();
                #endregion

                #region Copy routing
                // For i = 0 with company "C1", reservation 123, GID "G7" and user "U1", the
                // statement ends as VALUES('C1',123,1,'G',1,left('Doe ,
                // John',60),'G7',NULL,1,'<time>','U1'). For i = 1 it becomes BS 2, 'C', NULL guest
                // number, the company name, NULL GID, the PartyId and settlement 3.
                for (int i = 0; i < 2; i++)
                {
                    Sql = "INSERT INTO FO_BS_RES(COMPANY_ID,REG_NO,BS,G_TY,G_SNO,G_NM,G_ID,P_ID,SETL_ID,UPDATE_DT,UPDATE_BY)"
                        + " VALUES('" + fnSqlEsc(CompanyId) + "'," + ResNo + "," + (i + 1) + ",'" + (i == 0 ? "G" : "C") + "',";
                    if (i == 0)
                    {
                        Sql = Sql + "" + 1 + ",left('" + fnSqlEsc(GuestNm) + "',60)";
                    }
                    else
                        Sql += "NULL,'" + fnSqlEsc(CompNm) + "'";
                    if (i == 0) Sql += ",'" + fnSqlEsc(GID) + "',";
                    else Sql += ",NULL,";
                    if (i == 1) Sql += "'" + fnSqlEsc(pId) + "'";
                    else Sql += "NULL";
                    Sql += "," + (i == 0 ? "1" : "3") + ",";
                    Sql = Sql + "'" + strGlbTime + "','" + fnSqlEsc(UserId) + "')";
                    objTrn.CommandText = Sql;
                    objTrn.ExecuteNonQuery();
                }
                #endregion

                #region Create Split

                // znCompId was already checked as non-empty above, so this insert runs whenever
                // execution reaches here. It creates split 1 covering the stay dates with the
                // revenue id.
                if (znCompId.Trim() != "")
                {
                    Sql = "INSERT INTO AAFO0M0055(COMPANY_ID,REG_NO,S_NO,S_DT,E_DT,E_ST,R_ID,SP_ID,AS_S,P_R,C_DT,C_BY,U_DT,U_BY) "
                    + " VALUES('" + fnSqlEsc(CompanyId) + "'," + ResNo + "," + 1 + ",'";
                    Sql = Sql + fnSqlEsc(ArrivalDate) + "','" + fnSqlEsc(DepartureDate) + "',1,";
                    Sql = Sql + "'" + fnSqlEsc(znCompId) + "','S',2,100,";
                    Sql = Sql + "'" + strGlbTime + "','" + fnSqlEsc(UserId) + "',";
                    Sql = Sql + "'" + strGlbTime + "','" + fnSqlEsc(UserId) + "')";
                    objTrn.CommandText = Sql;
                    objTrn.ExecuteNonQuery();
                }

                #endregion
                #region Set_BS Reservation
                // dt_Split now holds the two built routes, so BS is set to 2.
                Sql = "UPDATE  FO_RESERVE SET BS= " + dt_Split.Rows.Count + " WHERE COMPANY_ID= '" + fnSqlEsc(CompanyId) + "' AND RESERVE_NO= " + ResNo;
                objTrn.CommandText = Sql;
                objTrn.ExecuteNonQuery();
                #endregion
                #endregion
                strrtMsg = "1";
            }
            catch (Exception er)
            {
                strrtMsg = "";
                throw new Exception(er.ToString());
            }

            return strrtMsg;
        }
        /// <summary>
        /// Replaces all routing of the reservation with one guest route built from the first split
        /// row. The route is type G, guest number 1, and its name is the title plus "LastName ,
        /// FirstName", cut to 60 characters. It also sets FO_RESERVE.BS to 1 and audits. Returns
        /// "1" on success and rethrows failures with the inner exception's full text.
        /// </summary>
        private string fnCreateDefaultRoute(string LocCompId, SqlCommand objTrn, string ResNo, string r_no, string RoutingData)
        {
            string StrRoutingMsg = "";
            try
            {
                string Sql = "";
                JObject jObject = JObject.Parse(RoutingData);
                JToken jUser = jObject["Split"];
                DataTable dt_Split = new DataTable();
                dt_Split = JsonConvert.DeserializeObject<DataTable>(jUser.ToString());


                string Updated_By = dt_Split.Rows[0]["UserId"].ToString().Trim();
                string GID = dt_Split.Rows[0]["GID"].ToString().Trim();
                string FName = dt_Split.Rows[0]["FirstName"].ToString().Trim();
                string LName = dt_Split.Rows[0]["LastName"].ToString().Trim();
                string Title = dt_Split.Rows[0]["Title"].ToString().Trim();

                string Loc_Cd = "";
                string GuestNm = LName + " , " + FName;
                string RmExColor = "";

                #region Get Global Time
                CommonFunction.GreenwichMeanTime objsql = new CommonFunction.GreenwichMeanTime();
                string strGlbTime = "";
                string strRecordFilter = "";
                strRecordFilter = objsql.fnGetGMTTime(LocCompId, Loc_Cd, "1");
                strRecordFilter = objsql.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.GMT_DT, strRecordFilter, ref RmExColor);
                Sql = "SELECT " + strRecordFilter;
                objTrn.CommandText = Sql;
                strGlbTime = Convert.ToString(objTrn.ExecuteScalar());
                #endregion Get Global Time

                // Both FO_BS_RES and FO_BS_RES_CHR are cleared so that no routes or charges from
                // an earlier routing remain attached to the reservation.
                Sql = "DELETE FROM FO_BS_RES WHERE COMPANY_ID='" + fnSqlEsc(LocCompId) + "' AND REG_NO=" + ResNo;
                objTrn.CommandText = Sql;
                objTrn.ExecuteNonQuery();
                Sql = "DELETE FROM FO_BS_RES_CHR WHERE COMPANY_ID='" + fnSqlEsc(LocCompId) + "' AND REG_NO=" + ResNo;
                objTrn.CommandText = Sql;
                objTrn.ExecuteNonQuery();
                int iCount = 0;
                #region Save default Routing
                {
                    // iCount goes from 0 to 1 and is used both as the BS number of this route and
                    // as the BS count on FO_RESERVE.
                    iCount = iCount + 1;
                    Sql = "INSERT INTO FO_BS_RES(COMPANY_ID,REG_NO,BS,G_TY,G_SNO,G_NM,G_ID,P_ID,C_DT,C_BY,RM_EX,RM_NO,UPDATE_DT,UPDATE_BY)"
                                 + " VALUES('" + fnSqlEsc(LocCompId) + "'," + ResNo + "," + iCount + ",'G',1,left('" + fnSqlEsc(Title) + " " + fnSqlEsc(GuestNm) + "',60),";
                    Sql = Sql + "'" + fnSqlEsc(GID) + "',";
                    Sql = Sql + "NULL,";
                    Sql = Sql + "'" + strGlbTime + "','" + fnSqlEsc(Updated_By) + "',";
                    Sql = Sql + "NULL,NULL,";
                    Sql = Sql + "'" + strGlbTime + "','" + fnSqlEsc(Updated_By) + "')";
                    objTrn.CommandText = Sql;
                    objTrn.ExecuteNonQuery();
                }

                #region Set_BS Reservation
                Sql = "UPDATE  FO_RESERVE SET BS= " + iCount + " WHERE COMPANY_ID= '" + fnSqlEsc(LocCompId) + "' AND RESERVE_NO = " + ResNo;
                objTrn.CommandText = Sql;
                objTrn.ExecuteNonQuery();
                #endregion
                // The audit receives the parsed input split table, not the single route written.
                // Each of its rows must therefore carry the Bill_Name, Settlement, Add1–Add3 and
                // Type columns the audit reads.
                fnCreateRoutingAudit(LocCompId, Updated_By, ResNo.ToString(), dt_Split, objTrn, strGlbTime);

                #endregion
                StrRoutingMsg = "1";
            }
            catch (Exception er)
            {
                throw new Exception(er.ToString());
            }

            return StrRoutingMsg;
        }
        /// <summary>
        /// Appends one audit batch of type 'R' for a reservation in AAFO0M0764. Every row in a
        /// batch shares the next SNO, and SP_NO numbers the splits from 1. When dtSplit is null or
        /// empty, a single row with SP_NO 0 is written instead.
        /// </summary>
        private void fnCreateRoutingAudit(string compId, string UserId, string resNo, DataTable dtSplit, SqlCommand objTrn, string strGlobalTime)
        {
            string Sql = "";
            string strSnoCondition = "";

            // MAX over no rows yields NULL, which Convert.ToString turns into "", so the first
            // batch gets SNO 1. If the highest existing SNO is 4, this batch gets 5.
            Sql = "SELECT MAX(SNO) FROM AAFO0M0764 (NOLOCK) WHERE COMPANY_ID='" + fnSqlEsc(compId.Trim()) + "' AND TY='R' AND R_NO=" + resNo;
            objTrn.CommandText = Sql;
            strSnoCondition = Convert.ToString(objTrn.ExecuteScalar());
            if (strSnoCondition == "")
                strSnoCondition = "1";
            else
                strSnoCondition = (Convert.ToInt32(strSnoCondition) + 1).ToString();
            int iSplitCount = 0;
            if (dtSplit == null)
                iSplitCount = 0;
            else
                iSplitCount = dtSplit.Rows.Count;
            if (iSplitCount == 0)
            {
                Sql = "INSERT INTO AAFO0M0764(Company_Id,Ty,R_No,Sno,Sp_No,C_By,C_Dt) VALUES('" + fnSqlEsc(compId) + "','R'," + resNo + "," + strSnoCondition + ",0,'" + fnSqlEsc(UserId) + "','" + strGlobalTime + "')";
                objTrn.CommandText = Sql;
                objTrn.ExecuteNonQuery();
            }
            else
            {
                for (int i = 0; i < dtSplit.Rows.Count; i++)
                {
                    // Bill_Name is cut to 60 characters by SQL LEFT. Type is stored in TY_ID and
                    // Settlement in St_Ty.
                    Sql = "INSERT INTO AAFO0M0764(Company_Id,Ty,R_No,Sno,Sp_No,C_By,C_Dt,Bl_Nm,St_Ty,Ad1,Ad2,Ad3,TY_ID) VALUES('" + fnSqlEsc(compId) + "','R'," + resNo + "," + strSnoCondition + "," + (i + 1) + ",'" + fnSqlEsc(UserId) + "','"
                            + strGlobalTime + "',left('" + fnSqlEsc(dtSplit.Rows[i]["Bill_Name"].ToString().Trim()) + "',60),'" + fnSqlEsc(dtSplit.Rows[i]["Settlement"].ToString().Trim()) + "','" + fnSqlEsc(dtSplit.Rows[i]["Add1"].ToString().Trim()) + "','" + fnSqlEsc(dtSplit.Rows[i]["Add2"].ToString().Trim()) + "','" + fnSqlEsc(dtSplit.Rows[i]["Add3"].ToString().Trim()) + "','" + fnSqlEsc(dtSplit.Rows[i]["Type"].ToString().Trim()) + "')";
                    objTrn.CommandText = Sql;
                    objTrn.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal; O'Brien becomes
        /// O''Brien. A null input returns null, which string concatenation then treats as empty.
        /// </summary>
        private static string fnSqlEsc(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }
        #endregion End_Routing Creation
    }
}
