/*
 * Rewrites a reservation's routing and split rows, add-on charge rows and OTA commission rows, all
 * through a SqlCommand (and whatever transaction it carries) handed in by the caller, plus small
 * helpers for date text, guest title lookup, transaction type names and Arabic text detection.
 * Every database method attaches its parameters with fnAddSqlParam, which records each one in a
 * local list, and detaches them with fnRemoveSqlParams, mostly inside a finally block. This lets
 * one shared command run many statements in a row without parameter names piling up.
 * fnCreateOTACommission first asks fnGetOTACommissionInd whether commission rows apply at all.
 * Several methods swallow exceptions and return an empty or default value, leaving rollback or
 * commit to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Data;
using Microsoft.CSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using LangTransLib;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
            /// <summary>
            /// Parses RoutingData, a JSON object with a "Split" array and a "Route" array, then
            /// deletes and re-inserts the reservation's FO_BS_RES split rows and AAFO0M0055 route
            /// rows on objTrn. Returns "1" only when every statement ran; any exception returns ""
            /// and leaves the statements already executed inside the caller's transaction, since
            /// this method neither commits nor rolls back.
            /// </summary>
            private string fnCreateRoute(string LocCompId, System.Data.SqlClient.SqlCommand objTrn, string ResNo, string r_no, string RoutingData)
        {

            string RetVal = "";
            // lstParams holds @RtCompId and @RtResNo, which stay attached for most of the method.
            // lstRowParams holds per-statement parameters and is emptied after each row so the
            // same names (@BsNo, @RtSNo, ...) can be added again on the next iteration.
            List<SqlParameter> lstParams = new List<SqlParameter>();
            List<SqlParameter> lstRowParams = new List<SqlParameter>();
            try
            {
                // A missing "Split" or "Route" key leaves the token null, so its ToString below
                // throws and the method returns "".
                JObject jObjInput = JObject.Parse(RoutingData);
                JToken jSplit = jObjInput["Split"];
                JToken jRoute = jObjInput["Route"];

                DataTable dtMain = new DataTable();
                DataTable dtRoute = new DataTable();



                // Json.NET builds each DataTable's columns from the objects in the array; the
                // column lookups below throw if an expected field such as "Type" or "Assign_To" is
                // absent.
                dtMain = JsonConvert.DeserializeObject<DataTable>(jSplit.ToString());
                dtRoute = JsonConvert.DeserializeObject<DataTable>(jRoute.ToString());

                string bOperaReqServer = "";
                string new_R_No = "";
                string CompId = LocCompId;
                // The first Split row supplies the user, stay dates and guest name for the whole
                // reservation; an empty Split array makes Rows[0] throw, so the method returns "".
                string UserId = dtMain.Rows[0]["UserId"].ToString().Trim();

                string Ind_S_Dt = dtMain.Rows[0]["ArrivalDt"].ToString().Trim();
                string Ind_E_Dt = dtMain.Rows[0]["DepartureDt"].ToString().Trim();


                string bRoutModify = "";

                string GID = "";
                string strAuditSql = "";
                string Ind_S_Dt_UD = "";
                string Ind_E_Dt_UD = "";
                new_R_No = dtMain.Rows[0]["GID"].ToString().Trim();

                string FirstName = dtMain.Rows[0]["FirstName"].ToString().Trim();
                string LastName = dtMain.Rows[0]["LastName"].ToString().Trim();
                string Title = dtMain.Rows[0]["Title"].ToString().Trim();

                // bRoutModify is "1" when the caller is editing an existing routing; that value
                // decides both the snapshot into AAFO0M0056 and the later delete of AAFO0M0055.
                if (jObjInput["bRoutModify"] != null)
                {
                    bRoutModify = jObjInput["bRoutModify"].ToString();
                }

                // Built as "LastName , FirstName", for example "Smith , John". The same value goes
                // into G_NM on every split row and is cut to 60 characters by left() in the
                // insert.
                GID = LastName + " , " + FirstName;

                string GmtTime = "";
                CommonFunction.GreenwichMeanTime GmtTim = new CommonFunction.GreenwichMeanTime();
                string LocGmtTime = GmtTim.fnGetGMTTime(LocCompId, Ind_S_Dt, "1");
                string UpdDate = GmtTim.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.UpdateDT, LocGmtTime, ref GmtTime);

                


                // UpdDate comes back from fnGetGMT as SQL expression text; running "SELECT " plus
                // that text turns it into the timestamp value stamped into U_DT/UPDATE_DT below.
                strAuditSql = "SELECT " + UpdDate;
                objTrn.CommandText = strAuditSql;
                UpdDate = Convert.ToString(objTrn.ExecuteScalar());

                fnAddSqlParam(objTrn, lstParams, "@RtCompId", LocCompId ?? "");
                fnAddSqlParam(objTrn, lstParams, "@RtResNo", ResNo);
                // Reads the creation date and user of the existing split rows before they are
                // deleted, so the rebuilt rows keep that creation information. CONVERT styles 101
                // and 108 give "mm/dd/yyyy hh:mi:ss" text.
                strAuditSql = "SELECT CONVERT(VARCHAR,C_DT,101)+' ' +CONVERT(VARCHAR,C_DT,108) AS CDT,C_BY FROM FO_BS_RES (NOLOCK) WHERE COMPANY_ID=@RtCompId AND REG_NO=@RtResNo";
                objTrn.CommandText = strAuditSql;
                SqlDataReader objSQLReaderAudit = objTrn.ExecuteReader();
                DataTable dtAuditMain = new DataTable();
                dtAuditMain.Load(objSQLReaderAudit);

                string bEntireComp_BS = "";
                string bEntireComp_RT = "";
                string c_By = "";
                string c_Dt = "";
                // With no earlier split rows, c_By stays "" and the inserts below fall back to
                // UpdDate and UserId as creation data.
                if (dtAuditMain.Rows.Count > 0)
                {
                    c_By = dtAuditMain.Rows[0]["C_BY"].ToString().Trim();
                    c_Dt = dtAuditMain.Rows[0]["CDT"].ToString().Trim();
                }


                if (dtMain != null)
                {
                    // Every split row of the reservation is removed here and rebuilt from the
                    // Split array further down.
                    strAuditSql = "DELETE FROM FO_BS_RES WHERE COMPANY_ID=@RtCompId AND REG_NO=@RtResNo";
                    objTrn.CommandText = strAuditSql;
                    objTrn.ExecuteNonQuery();
                }

                if (dtRoute != null)
                {
                    if (bRoutModify == "1")
                    {
                        // Removes any earlier snapshot rows that carry the same U_DT as route row
                        // S_NO 1, so copying the current rows again does not duplicate them. The
                        // INSERT ... SELECT * that follows needs AAFO0M0056 to have the same
                        // column layout as AAFO0M0055.
                        strAuditSql = "DELETE FROM AAFO0M0056 WHERE COMPANY_ID = @RtCompId AND REG_NO = @RtResNo AND U_DT =( SELECT U_DT FROM AAFO0M0055 WHERE COMPANY_ID = @RtCompId AND REG_NO = @RtResNo AND S_NO=1)";
                        objTrn.CommandText = strAuditSql;
                        objTrn.ExecuteNonQuery();

                        strAuditSql = "INSERT INTO AAFO0M0056 SELECT * FROM AAFO0M0055 WHERE COMPANY_ID = @RtCompId AND REG_NO = @RtResNo";
                        objTrn.CommandText = strAuditSql;
                        objTrn.ExecuteNonQuery();
                        // The shared parameters are detached while fnCreateRoutingAudit uses the
                        // same command and are reattached afterwards, so the statements below
                        // still find @RtCompId and @RtResNo.
                        fnRemoveSqlParams(objTrn, lstParams);
                        fnCreateRoutingAudit(CompId, UserId, ResNo.ToString(), dtMain, objTrn, UpdDate);
                        fnAddSqlParam(objTrn, lstParams, "@RtCompId", LocCompId ?? "");
                        fnAddSqlParam(objTrn, lstParams, "@RtResNo", ResNo);
                    }
                }

                if (dtMain != null)
                {
                    if(dtMain.Rows.Count > 0)
                    {
                        // BS on the reservation becomes the number of split rows. For example,
                        // three Split entries set BS = 3 and the inserted rows get BS 1, 2 and 3
                        // from i + 1.
                        strAuditSql = "UPDATE " + "  FO_RESERVE SET BS  = @RtBs WHERE COMPANY_ID  = @RtCompId AND " + "  RESERVE_NO      = @RtResNo";
                        fnAddSqlParam(objTrn, lstRowParams, "@RtBs", dtMain.Rows.Count);
                        objTrn.CommandText = strAuditSql;
                        objTrn.ExecuteNonQuery();  
                        fnRemoveSqlParams(objTrn, lstRowParams);
                    

                    for (int i=0; i< dtMain.Rows.Count;i++)
                    {

                        strAuditSql = "INSERT INTO FO_BS_RES(COMPANY_ID,REG_NO,BS,G_TY,G_SNO,G_NM,G_ID,P_ID,G_ADD1,G_ADD2,G_ADD3,SETL_ID,K_NM,M_ID,L_ID,C_DT,C_BY,RM_EX,RM_NO,UPDATE_DT,UPDATE_BY) VALUES(";

                        strAuditSql = strAuditSql + "@RtCompId,@RtResNo,@BsNo,@BsGTy,";//G_TY
                        fnAddSqlParam(objTrn, lstRowParams, "@BsNo", i + 1);
                        fnAddSqlParam(objTrn, lstRowParams, "@BsGTy", dtMain.Rows[i]["Type"].ToString().Trim());
                        strAuditSql = strAuditSql + "@BsGSno,";//G_SNO
                        // The Type code selects which identity columns are filled. "G" rows carry
                        // Guest_Sno and GID; "C", "S" and "T" rows carry PartyId; only "T" carries
                        // Trv_Agent into L_ID. The columns a row does not use are bound to DBNull
                        // through fnAddSqlParam.
                        if (dtMain.Rows[i]["Type"].ToString().Trim() == "G")
                        {
                            fnAddSqlParam(objTrn, lstRowParams, "@BsGSno", dtMain.Rows[i]["Guest_Sno"].ToString().Trim());
                        }
                        else
                        {
                            fnAddSqlParam(objTrn, lstRowParams, "@BsGSno", null);
                        }
                        strAuditSql = strAuditSql + "left(@BsGNm,60)";
                        fnAddSqlParam(objTrn, lstRowParams, "@BsGNm", GID);

                        strAuditSql = strAuditSql + ",@BsGId,";//G_ID
                        if (dtMain.Rows[i]["Type"].ToString().Trim() == "G")
                        {

                            // An empty GID is stored as NULL rather than as an empty string.
                            fnAddSqlParam(objTrn, lstRowParams, "@BsGId", dtMain.Rows[i]["GID"].ToString().Trim() == "" ? null : dtMain.Rows[i]["GID"].ToString().Trim());

                        }
                        else
                        {
                            fnAddSqlParam(objTrn, lstRowParams, "@BsGId", null);//G_ID
                        }
                        strAuditSql = strAuditSql + "@BsPId";//P_ID
                        if (dtMain.Rows[i]["Type"].ToString().Trim() == "C" || dtMain.Rows[i]["Type"].ToString().Trim() == "S" || dtMain.Rows[i]["Type"].ToString().Trim() == "T")
                        {
                            fnAddSqlParam(objTrn, lstRowParams, "@BsPId", dtMain.Rows[i]["PartyId"].ToString().Trim());//P_ID
                        }
                        else
                        {
                            fnAddSqlParam(objTrn, lstRowParams, "@BsPId", null);//P_ID
                        }


                        strAuditSql = strAuditSql + ",@BsAdd1";
                        fnAddSqlParam(objTrn, lstRowParams, "@BsAdd1", dtMain.Rows[i]["Add1"].ToString().Trim());

                        strAuditSql = strAuditSql + ",@BsAdd2";
                        fnAddSqlParam(objTrn, lstRowParams, "@BsAdd2", dtMain.Rows[i]["Add2"].ToString().Trim());

                        strAuditSql = strAuditSql + ",@BsAdd3";
                        fnAddSqlParam(objTrn, lstRowParams, "@BsAdd3", dtMain.Rows[i]["Add3"].ToString().Trim());

                        strAuditSql = strAuditSql + ",@BsSetlId";
                        fnAddSqlParam(objTrn, lstRowParams, "@BsSetlId", dtMain.Rows[i]["Settlement"].ToString().Trim());

                        strAuditSql = strAuditSql + ",@BsKNm";
                        fnAddSqlParam(objTrn, lstRowParams, "@BsKNm", dtMain.Rows[i]["Add4"].ToString().Trim());

                        strAuditSql = strAuditSql + ",@BsMId" + ",";
                        fnAddSqlParam(objTrn, lstRowParams, "@BsMId", dtMain.Rows[i]["PostCd"].ToString().Trim());

                        strAuditSql = strAuditSql + "@BsLId" + ",";
                        if (dtMain.Rows[i]["Type"].ToString().Trim() == "T")
                            fnAddSqlParam(objTrn, lstRowParams, "@BsLId", dtMain.Rows[i]["Trv_Agent"].ToString().Trim());
                        else
                            fnAddSqlParam(objTrn, lstRowParams, "@BsLId", null);

                        strAuditSql = strAuditSql + "@BsCDt,@BsCBy,";
                        // Reuses the creation data read before the delete, so rebuilding the rows
                        // does not reset who created them or when.
                        if (c_By != "")
                        {
                            fnAddSqlParam(objTrn, lstRowParams, "@BsCDt", c_Dt);
                            fnAddSqlParam(objTrn, lstRowParams, "@BsCBy", c_By);
                        }
                        else
                        {
                            fnAddSqlParam(objTrn, lstRowParams, "@BsCDt", UpdDate);
                            fnAddSqlParam(objTrn, lstRowParams, "@BsCBy", UserId);
                        }

                        strAuditSql = strAuditSql + "@BsRmEx,@BsRmNo,";
                        fnAddSqlParam(objTrn, lstRowParams, "@BsRmEx", dtMain.Rows[i]["Extensions"].ToString().Trim());
                        fnAddSqlParam(objTrn, lstRowParams, "@BsRmNo", dtMain.Rows[i]["RoomNo"].ToString().Trim());

                        strAuditSql = strAuditSql + "@BsUDt,@BsUBy)";
                        fnAddSqlParam(objTrn, lstRowParams, "@BsUDt", UpdDate);
                        fnAddSqlParam(objTrn, lstRowParams, "@BsUBy", UserId);
                           



                        objTrn.CommandText = strAuditSql;
                        objTrn.ExecuteNonQuery();
                        // Detaching the row parameters here is what allows the next iteration to
                        // add @BsNo and the rest again under the same names.
                        fnRemoveSqlParams(objTrn, lstRowParams);
                            }
                        }
                    }

                if (dtRoute != null)
                {
                        // Existing route rows are dropped when editing or when new ones arrive.
                        // With bRoutModify not "1" and an empty Route array, the old rows stay and
                        // only have their dates refreshed in the block below the loop.
                        if (bRoutModify == "1" || dtRoute.Rows.Count != 0)
                        {
                        strAuditSql = "DELETE FROM AAFO0M0055 WHERE COMPANY_ID=@RtCompId AND REG_NO=@RtResNo";
                        objTrn.CommandText = strAuditSql;
                        objTrn.ExecuteNonQuery();
                    }


                    for (int j = 0; j < dtRoute.Rows.Count; j++)
                    {

                        // bEntireComp_RT is overwritten on each row and is not read after the
                        // assignment.
                        bEntireComp_RT = dtRoute.Rows[j]["Entire_Stay"].ToString().Trim();


                        strAuditSql = "INSERT INTO AAFO0M0055(COMPANY_ID,REG_NO,S_NO,S_DT,E_DT,E_ST,R_ID,G_ID,SP_ID,AS_S,AS_R,AS_E1,AS_E2,AS_T,P_R,D_SN,C_DT,C_BY,U_DT,U_BY,AS_S2,SP_TX) VALUES(";
                        strAuditSql = strAuditSql + "@RtCompId,@RtResNo,@RtSNo,@RtSDt,@RtEDt,@RtESt,";//S_NO
                        fnAddSqlParam(objTrn, lstRowParams, "@RtSNo", j + 1);

                        // Entire_Stay "1" ties the row to the reservation's arrival and departure
                        // and stores E_ST as "1". Any other value uses the row's own
                        // Start_Dt/End_Dt and stores E_ST 2. GetDbDate with true swaps the first
                        // two date parts, so "A/B/C" becomes "B/A/C".
                        if (dtRoute.Rows[j]["Entire_Stay"].ToString().Trim() == "1")
                        {
                            fnAddSqlParam(objTrn, lstRowParams, "@RtSDt", GetDbDate(Ind_S_Dt, true));
                            fnAddSqlParam(objTrn, lstRowParams, "@RtEDt", GetDbDate(Ind_E_Dt, true));
                            fnAddSqlParam(objTrn, lstRowParams, "@RtESt", dtRoute.Rows[j]["Entire_Stay"].ToString().Trim());
                        }
                        else
                        {
                            fnAddSqlParam(objTrn, lstRowParams, "@RtSDt", GetDbDate(dtRoute.Rows[j]["Start_Dt"].ToString().Trim(), true));
                            fnAddSqlParam(objTrn, lstRowParams, "@RtEDt", GetDbDate(dtRoute.Rows[j]["End_Dt"].ToString().Trim(), true));
                            fnAddSqlParam(objTrn, lstRowParams, "@RtESt", 2);
                        }

                        strAuditSql = strAuditSql + "@RtRId,";
                        // A Revenue of "0" means no revenue id, so R_ID is stored as NULL.
                        if (dtRoute.Rows[j]["Revenue"].ToString().Trim() == "0")
                            fnAddSqlParam(objTrn, lstRowParams, "@RtRId", null);
                        else
                            fnAddSqlParam(objTrn, lstRowParams, "@RtRId", dtRoute.Rows[j]["Revenue"].ToString().Trim());

                        strAuditSql = strAuditSql + "@RtGId,";
                        if (dtRoute.Rows[j]["GroupId"].ToString().Trim() == "")
                            fnAddSqlParam(objTrn, lstRowParams, "@RtGId", null);
                        else
                            fnAddSqlParam(objTrn, lstRowParams, "@RtGId", dtRoute.Rows[j]["GroupId"].ToString().Trim());

                        strAuditSql = strAuditSql + "@RtSpId,";//SP_ID
                        fnAddSqlParam(objTrn, lstRowParams, "@RtSpId", dtRoute.Rows[j]["Type"].ToString().Trim());

                        // The Type decides which of AS_S, AS_R, AS_E1, AS_E2 and AS_T get values.
                        // "S" fills AS_S from Assign_To. "R" and "T" fill AS_R from Assign_To and
                        // AS_T from Res_No. "E" fills AS_E1 from Res_No and AS_E2 from Assign_To.
                        // The remaining columns in each branch are written as literal NULL.
                        if (dtRoute.Rows[j]["Type"].ToString().Trim() == "S")
                        {
                            strAuditSql = strAuditSql + " @RtAsS, NULL, NULL,NULL,NULL,";
                            fnAddSqlParam(objTrn, lstRowParams, "@RtAsS", dtRoute.Rows[j]["Assign_To"].ToString().Trim() == "" ? null : dtRoute.Rows[j]["Assign_To"].ToString());

                        }
                        else if (dtRoute.Rows[j]["Type"].ToString().Trim() == "R" || dtRoute.Rows[j]["Type"].ToString().Trim() == "T")
                        {
                            strAuditSql = strAuditSql + " NULL, @RtAsR, NULL,NULL,@RtAsT,";
                            fnAddSqlParam(objTrn, lstRowParams, "@RtAsR", dtRoute.Rows[j]["Assign_To"].ToString());
                            fnAddSqlParam(objTrn, lstRowParams, "@RtAsT", dtRoute.Rows[j]["Res_No"].ToString().Trim() == "" ? null : dtRoute.Rows[j]["Res_No"].ToString().Trim());
                        }
                        else if (dtRoute.Rows[j]["Type"].ToString().Trim() == "E")
                        {
                            strAuditSql = strAuditSql + "NULL, NULL, @RtAsE1,@RtAsE2,NULL,";
                            fnAddSqlParam(objTrn, lstRowParams, "@RtAsE1", (dtRoute.Rows[j]["Res_No"].ToString() == "") ? null : dtRoute.Rows[j]["Res_No"].ToString());
                            fnAddSqlParam(objTrn, lstRowParams, "@RtAsE2", (dtRoute.Rows[j]["Assign_To"].ToString() == "") ? null : dtRoute.Rows[j]["Assign_To"].ToString());
                        }

                        // P_R takes Percentage, empty becoming NULL; D_SN is always written as
                        // NULL.
                        strAuditSql = strAuditSql + " @RtPr ,NULL,";
                        fnAddSqlParam(objTrn, lstRowParams, "@RtPr", dtRoute.Rows[j]["Percentage"].ToString().Trim() == "" ? null : dtRoute.Rows[j]["Percentage"].ToString());

                        strAuditSql = strAuditSql + "@RtCDt,@RtCBy,";//C_DT,C_BY
                        if (c_By.Trim() != "")
                        {
                            fnAddSqlParam(objTrn, lstRowParams, "@RtCDt", c_Dt);
                            fnAddSqlParam(objTrn, lstRowParams, "@RtCBy", c_By.Trim());
                        }
                        else
                        {
                            fnAddSqlParam(objTrn, lstRowParams, "@RtCDt", UpdDate);
                            fnAddSqlParam(objTrn, lstRowParams, "@RtCBy", UserId);
                        }
                        strAuditSql = strAuditSql + "@RtUDt,@RtUBy,";//U_DT,U_BY
                        fnAddSqlParam(objTrn, lstRowParams, "@RtUDt", UpdDate);
                        fnAddSqlParam(objTrn, lstRowParams, "@RtUBy", UserId);
                        strAuditSql = strAuditSql + "@RtAsS2,@RtSpTx)";
                        // AS_S2 and SP_TX come from ixSplitToNo and ixSplitTax, with empty text
                        // stored as NULL.
                        fnAddSqlParam(objTrn, lstRowParams, "@RtAsS2", dtRoute.Rows[j]["ixSplitToNo"].ToString().Trim() == "" ? null : dtRoute.Rows[j]["ixSplitToNo"].ToString().Trim());
                        fnAddSqlParam(objTrn, lstRowParams, "@RtSpTx", dtRoute.Rows[j]["ixSplitTax"].ToString().Trim() == "" ? null : dtRoute.Rows[j]["ixSplitTax"].ToString().Trim());



                        objTrn.CommandText = strAuditSql;
                        objTrn.ExecuteNonQuery();
                        fnRemoveSqlParams(objTrn, lstRowParams);

                    }

                  // With no new route rows, the kept entire-stay rows (E_ST = 1) get their dates
                  // moved to the current stay. Convert.ToInt64 throws on a non-numeric ResNo,
                  // which sends control to the catch and returns "".
                  if (dtRoute.Rows.Count == 0) 
                    {
                        strAuditSql = "UPDATE AAFO0M0055 set S_DT=@RtIndSDt ,E_DT=@RtIndEDt where company_id=@RtCompId and REG_NO=@RtRegNo and e_St=1";
                        fnAddSqlParam(objTrn, lstRowParams, "@RtIndSDt", GetDbDate(Ind_S_Dt, true) + " 00:00:00:000");
                        fnAddSqlParam(objTrn, lstRowParams, "@RtIndEDt", GetDbDate(Ind_E_Dt, true) + " 00:00:00:000");
                        fnAddSqlParam(objTrn, lstRowParams, "@RtRegNo", Convert.ToInt64(ResNo));
                        objTrn.CommandText = strAuditSql;
                        objTrn.ExecuteNonQuery();
                        fnRemoveSqlParams(objTrn, lstRowParams);
                    }
                    else
                    {
                        for (int j = 0; j < dtRoute.Rows.Count; j++)
                        {
                            if (dtRoute.Rows[j]["Entire_Stay"].ToString().Trim() == "1")
                            {
                                dtRoute.Rows[j]["Start_Dt"] = Ind_S_Dt + " 00.00.00.000";
                                dtRoute.Rows[j]["End_Dt"] = Ind_E_Dt + " 00.00.00.000";
                            }
                        }
                        }

                    }

                    // Reached only after every statement above has succeeded.
                    RetVal = "1";

            }
            catch (Exception)
            {
                RetVal = "";
            }
            finally
            {
                // Runs on success and on failure, so the caller's command is left without any of
                // this method's parameters.
                fnRemoveSqlParams(objTrn, lstRowParams);
                fnRemoveSqlParams(objTrn, lstParams);
            }



            return RetVal;
        }


           /// <summary>
           /// Maps a one-character settlement type code to its display name. Matching is
           /// case-sensitive; an unknown code or the default empty argument gives "Guest Charges".
           /// Both "C" and "L" give "Proforma Invoice".
           /// </summary>
           private string fnRetTrnTypeName(string C_Setl_Type_Id = "")
        {
            string TrnNm = "";
            switch (C_Setl_Type_Id)
            {
                case "7": { TrnNm = "Spa Settlement"; }
                    break;
                case "A": { TrnNm = "Paid Out"; }
                    break;
                case "B": { TrnNm = "Guest Room Bill"; }
                    break;
                case "C": { TrnNm = "Proforma Invoice"; }
                    break;
                case "D": { TrnNm = "Banquet Bill Settle"; }
                    break;
                case "E": { TrnNm = "Extra Person"; }
                    break;
                case "F": { TrnNm = "Guest Receipts"; }
                    break;
                case "G": { TrnNm = "Guest Charges"; }
                    break;
                case "H": { TrnNm = "Facility Settle"; }
                    break;
                case "I": { TrnNm = "Misc Bill Settle"; }
                    break;
                case "J": { TrnNm = "Opening Balance"; }
                    break;
                case "L": { TrnNm = "Proforma Invoice"; }
                    break;
                case "M": { TrnNm = "Misc Sales"; }
                    break;
                case "N": { TrnNm = "New Package"; }
                    break;
                case "O": { TrnNm = "POS Bill Settlement"; }
                    break;
                case "P": { TrnNm = "Plan"; }
                    break;
                case "R": { TrnNm = "Room Tariff"; }
                    break;
                case "S": { TrnNm = "Guest Bill Settle"; }
                    break;
                case "T": { TrnNm = "Transfer Dr/Cr"; }
                    break;
                case "V": { TrnNm = "Reservation Charges"; }
                    break;
                case "U": { TrnNm = "Member Settlement"; }
                    break;
                case "W": { TrnNm = "Temp.Folio Settle"; }
                    break;
                case "X": { TrnNm = "Refund"; }
                    break;
                case "Y": { TrnNm = "Reservation Advance"; }
                    break;

                case "Z": { TrnNm = "Telephone Charges"; }
                    break;

                default: { TrnNm = "Guest Charges"; }
                    break;
            }
            return TrnNm;
        }



        /// <summary>
        /// Reorders date text. After "-" is turned into "/", IsUserDate true always swaps the first
        /// two parts, so "A-B-C" becomes "B/A/C". With false, the swap happens only when the
        /// current culture's short date pattern starts with D; a pattern starting with M, or any
        /// other letter, returns ConDt unchanged. Text with fewer than three parts throws
        /// IndexOutOfRangeException, and any parts after the third are dropped.
        /// </summary>
        public static string GetDbDate(string ConDt, bool IsUserDate)
        {
            string sDbConDt = string.Empty;
            bool IsDate = false;
            string UserDateFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
            if (UserDateFormat.Substring(0, 1).ToString().ToUpper() == "M")
                IsDate = false;
            else if (UserDateFormat.Substring(0, 1).ToString().ToUpper() == "D")
                IsDate = true;

            if (IsUserDate)
            {
                string[] arrAllSplitStrings = ConDt.Replace("-", "/").Split('/');
                sDbConDt = string.Empty;
                sDbConDt = arrAllSplitStrings[1].ToString() + "/" + arrAllSplitStrings[0].ToString() + "/" + arrAllSplitStrings[2].ToString();
            }
            else
            {
                if (IsDate)
                {
                    string[] arrAllSplitStrings = ConDt.Replace("-", "/").Split('/');
                    sDbConDt = string.Empty;
                    sDbConDt = arrAllSplitStrings[1].ToString() + "/" + arrAllSplitStrings[0].ToString() + "/" + arrAllSplitStrings[2].ToString();
                }
                else
                {
                    sDbConDt = ConDt;
                }
            }

            return sDbConDt;
        }


        /// <summary>
        /// Returns a party's A_ROUT_ID when bInd is 0 and partyId is not blank, using only parties
        /// of type 'C'. Otherwise, or when that value is empty, it returns every REVENUE_ID whose
        /// I_Ind is set, joined by commas (for example "R1,R2"). There is no catch, so database
        /// errors reach the caller after the parameters are detached.
        /// </summary>
        private string fnGetRevId(int bInd, string compId, string partyId, SqlCommand objTrn)
        {
            string Id = "";
            string Qry = "";
            List<SqlParameter> lstParams = new List<SqlParameter>();
            try
            {
                fnAddSqlParam(objTrn, lstParams, "@RevCompId", compId ?? "");
                if (partyId.Trim() != "")
                {
                    if (bInd == 0)
                    {
                        Qry = "SELECT ISNULL(A_ROUT_ID,'') FROM MST_PARTY (NOLOCK) WHERE COMPANY_ID =@RevCompId AND PARTY_TY_ID ='C' AND PARTY_ID =@RevPartyId AND A_ROUT_ID IS NOT NULL";
                        fnAddSqlParam(objTrn, lstParams, "@RevPartyId", partyId.Trim());
                        objTrn.CommandText = Qry;
                        // A missing row makes ExecuteScalar return null, and Convert.ToString
                        // turns that into "", which sends control into the fallback query below.
                        Id = Convert.ToString(objTrn.ExecuteScalar());
                        if (Id == null) Id = "";
                    }
                }
                if (Id.Trim() == "")
                {

                    Qry = "Select REVENUE_ID from FC_REVENUE (NOLOCK) Where Company_Id =@RevCompId and I_Ind is not null";
                    objTrn.CommandText = Qry;
                    SqlDataReader objValue = objTrn.ExecuteReader();
                    DataTable dtDesc = new DataTable();
                    dtDesc.Load(objValue);
                    if (dtDesc.Rows.Count != 0)
                    {
                        for (int i = 0; i < dtDesc.Rows.Count; i++)
                        {
                            if (Id.Trim() == "")
                                Id = dtDesc.Rows[i]["REVENUE_ID"].ToString().Trim();
                            else
                                Id = Id + "," + dtDesc.Rows[i]["REVENUE_ID"].ToString().Trim();
                        }
                    }
                }
            }
            finally
            {
                fnRemoveSqlParams(objTrn, lstParams);
            }
            return Id;
        }

        /// <summary>
        /// Looks up a guest title id. A non-empty TitleNm is matched as a prefix, so "Mr" also
        /// matches names starting "Mrs". With no ORDER BY, which row comes first is left to the
        /// server. Any error is swallowed and returns "".
        /// </summary>
        public string fnGetGuestTitleId(SqlCommand cmdTran, string CompId, string TitleNm)
        {
            string sTitleId = "";

            string QryTitle = "";
            List<SqlParameter> lstParams = new List<SqlParameter>();
            try
            {               

                if (TitleNm != "")
                {
                    QryTitle = "SELECT GUEST_INFORM_ID FROM FO_GUEST_INFORM (NOLOCK) WHERE COMPANY_ID=@TitleCompId AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_NM like RTRIM(@TitleNm + '%')";
                }
                else
                {
                    QryTitle = "SELECT GUEST_INFORM_ID FROM FO_GUEST_INFORM (NOLOCK) WHERE COMPANY_ID=@TitleCompId AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_NM like RTRIM(@TitleNm)";


                }

                fnAddSqlParam(cmdTran, lstParams, "@TitleCompId", CompId ?? "");
                fnAddSqlParam(cmdTran, lstParams, "@TitleNm", TitleNm ?? "");
                cmdTran.CommandText = QryTitle;
                DataTable dtValue = new DataTable();
                SqlDataReader objSQLReaderValue = cmdTran.ExecuteReader();
                dtValue.Load(objSQLReaderValue);

                if (dtValue.Rows.Count > 0)
                    sTitleId = dtValue.Rows[0]["GUEST_INFORM_ID"].ToString().Trim();
            }
            catch (Exception)
            {

            }
            finally
            {
                fnRemoveSqlParams(cmdTran, lstParams);
            }

            return sTitleId;
        }


        /// <summary>
        /// Inserts one AAFO0M0282 row for each add-on whose name matches an active outlet revenue,
        /// logging the names that match none. S_N numbers continue from the highest S_N for the
        /// whole company. For example, a current max of 40 gives 41, 42, and so on, and skipped
        /// add-ons still use up a number. Returns "" on every path; an exception stops the loop but
        /// keeps the rows already inserted.
        /// </summary>
        public string fnCreateAddon(List<clsAddon> lstAddon, string CompId, string ReserveNo, SqlCommand sCmd, string CurrecyId, string ArrDate, string DeptDate)
        {
            string sRet = "";
            string SqlQry = "";
            string Rev = "";
            string Outlet = "";
            int iInd = 3;
            string AddonNm = "";

            string AddonNoofunits;
            string AddonPriceperUnit;

            int NoofUnits;
            decimal PriceperUnit;

            List<SqlParameter> lstParams = new List<SqlParameter>();

            try
            {
                decimal TamntPerUnit = new decimal(0);
                int TnoofUnits = 0;

                // Fetched once, up front, so that the log entries for unmatched add-ons can be
                // written later in the loop.
                string GlobalTime = fnGetGlobalTime(sCmd, CompId);


                SqlQry = "SELECT ISNULL(MAX(S_N),0) AS S_N  FROM AAFO0M0282 (NOLOCK) WHERE COMPANY_ID = @AddonCompIdT ";
                fnAddSqlParam(sCmd, lstParams, "@AddonCompIdT", CompId.Trim());

                sCmd.CommandText = SqlQry;
                string Id = Convert.ToString(sCmd.ExecuteScalar());
                fnRemoveSqlParams(sCmd, lstParams);



                // Loads the active revenue/outlet pairs once, excluding outlet 'AL'. Each add-on
                // is then matched in memory against E_ID instead of running one query per add-on.
                SqlQry = "SELECT A.REVENUE_ID, A.OUTLET_ID, B.E_ID FROM FC_OUTLET_REVENUE A (NOLOCK), FC_REVENUE B (NOLOCK) WHERE " +
                      " A.COMPANY_ID = B.COMPANY_ID AND A.REVENUE_ID = B.REVENUE_ID AND A.COMPANY_ID = @AddonCompId AND " +
                       " A.A_IND = 1 AND A.OUTLET_ID <>'AL'  ORDER BY A.OUTLET_ID, A.REVENUE_ID ";
                fnAddSqlParam(sCmd, lstParams, "@AddonCompId", CompId);

                sCmd.CommandText = SqlQry;
                DataTable dtValue = new DataTable();
                SqlDataReader objSQLReaderValue = sCmd.ExecuteReader();
                dtValue.Load(objSQLReaderValue);
                fnRemoveSqlParams(sCmd, lstParams);




                foreach (clsAddon objAddon in lstAddon)
                {
                    // Makes the Select below compare E_ID with the add-on name case-insensitively.
                    dtValue.CaseSensitive = false;
                    Id =  Convert.ToString( Convert.ToInt32(Id) + 1);
                    AddonNm = (objAddon.AddoNm == null ? "" : objAddon.AddoNm.ToString().Trim());


                    // Single quotes are doubled because DataTable.Select uses its own filter
                    // expression syntax, where a quote would end the string literal.
                    DataRow[] dr = dtValue.Select("E_ID ='" + AddonNm.Replace("'", "''") + "'");

                    if (dr.Length > 0)
                    {
                        Rev = (dr[0]["REVENUE_ID"].ToString().Trim() == "" ? "NULL" : dr[0]["REVENUE_ID"].ToString().Trim());
                        Outlet = (dr[0]["OUTLET_ID"].ToString().Trim() == "" ? "NULL" : dr[0]["OUTLET_ID"].ToString().Trim());

                        AddonNoofunits = (objAddon.NoOfunits == null ? "" : objAddon.NoOfunits.ToString());
                        AddonPriceperUnit = (objAddon.PriceperUnit == null ? "" : objAddon.PriceperUnit.ToString());

                        // A blank count or price counts as 0. Non-numeric text throws, and the
                        // catch then ends processing of the remaining add-ons.
                        NoofUnits = AddonNoofunits == "" ? 0 : Convert.ToInt32(AddonNoofunits);
                        PriceperUnit = AddonPriceperUnit == "" ? 0 : Convert.ToDecimal(AddonPriceperUnit);

                        // The stored amount is units times price, for example 3 × 250.50 = 751.50,
                        // which goes into C_A. The unit count itself goes into A_IND, and S_IND is
                        // the fixed iInd of 3.
                        decimal AmtPerUnit = NoofUnits * PriceperUnit;


                        SqlQry = "INSERT INTO AAFO0M0282(COMPANY_ID,R_N,S_N,R_I,O_I,S_IND,S_DT,E_DT,C_A ,C_ID,A_IND) VALUES(@AddonCompId" +
                            ",@AddonResNo,@AddonSNo,@AddonRev,@AddonOutlet,@AddonInd,@AddonSDt,@AddonEDt,@AddonAmt,@AddonCurId,@AddonUnits )";
                        fnAddSqlParam(sCmd, lstParams, "@AddonCompId", CompId);
                        fnAddSqlParam(sCmd, lstParams, "@AddonResNo", ReserveNo);
                        fnAddSqlParam(sCmd, lstParams, "@AddonSNo", Id);
                        fnAddSqlParam(sCmd, lstParams, "@AddonRev", Rev);
                        fnAddSqlParam(sCmd, lstParams, "@AddonOutlet", Outlet);
                        fnAddSqlParam(sCmd, lstParams, "@AddonInd", iInd);
                        fnAddSqlParam(sCmd, lstParams, "@AddonSDt", ArrDate ?? "");
                        fnAddSqlParam(sCmd, lstParams, "@AddonEDt", DeptDate ?? "");
                        fnAddSqlParam(sCmd, lstParams, "@AddonAmt", AmtPerUnit.ToString());
                        fnAddSqlParam(sCmd, lstParams, "@AddonCurId", CurrecyId ?? "");
                        fnAddSqlParam(sCmd, lstParams, "@AddonUnits", NoofUnits);

                        sCmd.CommandText = SqlQry;
                        sCmd.ExecuteNonQuery();
                        fnRemoveSqlParams(sCmd, lstParams);

                    }
                    else
                    {
                        string strMsg = "Addon Revenue is not Available for :-" + AddonNm;
                        fnCreateLogtoDB(strMsg, CompId, "STH", "STH", "", GlobalTime, sCmd);
                    }

                }

            }
            catch (Exception)
            {

            }
            finally
            {
                fnRemoveSqlParams(sCmd, lstParams);
            }




            return sRet;
        }

        /// <summary>
        /// Returns true when the text holds any character in the Unicode Arabic, Arabic Supplement,
        /// part of Arabic Presentation Forms-A, or Arabic Presentation Forms-B ranges. A null
        /// argument makes IsMatch throw, which is caught and returns false.
        /// </summary>
        public bool HasArabicCharacters(string text)
        {
            try
            {
                Regex regArabic = new Regex("[\u0600-\u06FF]|[\u0750-\u077F]|[\uFB50-\uFC3F]|[\uFE70-\uFEFC]");
                return regArabic.IsMatch(text);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads COMMISSION_IND for an active hotel/channel mapping. A NULL value is turned into 0
        /// by ISNULL, no matching row gives a null scalar that Convert.ToInt16 turns into 0, and
        /// any error also returns 0.
        /// </summary>
        public int fnGetOTACommissionInd(string compId, string crHotelCode, string crGdsCode, SqlCommand sCmd)
        {
            int iCommissionInd = 0;
            string SqlQry = "";
            List<SqlParameter> lstParams = new List<SqlParameter>();
            try
            {
                SqlQry = "SELECT ISNULL(COMMISSION_IND,0) AS COMMISSION_IND FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID=@CommCompId AND INT_HOTEL_ID=@CommHotelId AND CM_ID=@CommCmId AND A_IND=1";
                fnAddSqlParam(sCmd, lstParams, "@CommCompId", compId ?? "");
                fnAddSqlParam(sCmd, lstParams, "@CommHotelId", crHotelCode ?? "");
                fnAddSqlParam(sCmd, lstParams, "@CommCmId", crGdsCode ?? "");
                sCmd.CommandText = SqlQry;
                iCommissionInd = Convert.ToInt16(sCmd.ExecuteScalar());
            }
            catch (Exception)
            {

            }
            finally
            {
                fnRemoveSqlParams(sCmd, lstParams);
            }
            return iCommissionInd;
        }

        /// <summary>
        /// Writes commission rows only when the channel's commission indicator is 2. Mode "C" sets
        /// the existing FO_RESERVE_OTA rows to status 9. Any other mode inserts a new row with
        /// status 1, and Mode "E" first deletes the existing ones, so an edit replaces rather than
        /// adds. Nothing is inserted when AmountBeforeTax is null or empty. Errors are swallowed
        /// and the return value is always "".
        /// </summary>
        public string fnCreateOTACommission(string Mode, clsCommission objCommission, string CompId, string OtaId, string UniqueId, string RNo, string ReserveNO, SqlCommand sCmd, string HotelCode, string GstPartyId)
        {
            string sRet = "";
            int iStatus = 1;
            string SqlQry = "";
            string CommissionAmt = "";
            string Tax2 = "";
            string Tax3 = "";
            string Tax4 = "";
            string Tax5 = "";
            string Tax6 = "";
            string NullVal = "NULL";
            List<SqlParameter> lstParams = new List<SqlParameter>();

            try
            {
                int iCommissionInd = fnGetOTACommissionInd(CompId, HotelCode, OtaId, sCmd);
                if (iCommissionInd == 2)
                {
                    if (Mode == "C")
                    {
                        iStatus = 9;
                        // In this branch the parameters are attached only for the status update;
                        // the insert branch adds @OtaCompId and @OtaResrNo on its own path.
                        SqlQry = "UPDATE FO_RESERVE_OTA SET STATUS=@OtaStatus WHERE COMPANY_ID=@OtaCompId AND RESR_NO=@OtaResrNo";
                        fnAddSqlParam(sCmd, lstParams, "@OtaStatus", iStatus);
                        fnAddSqlParam(sCmd, lstParams, "@OtaCompId", CompId ?? "");
                        fnAddSqlParam(sCmd, lstParams, "@OtaResrNo", RNo);
                        sCmd.CommandText = SqlQry;
                        sCmd.ExecuteNonQuery();
                    }
                    else
                    {
                        if (objCommission.AmountBeforeTax != null)
                        {
                            if (objCommission.AmountBeforeTax.ToString() != "")
                            {
                                fnAddSqlParam(sCmd, lstParams, "@OtaCompId", CompId ?? "");
                                fnAddSqlParam(sCmd, lstParams, "@OtaResrNo", RNo);

                                if (Mode == "E")
                                {
                                    SqlQry = "DELETE FROM FO_RESERVE_OTA WHERE COMPANY_ID=@OtaCompId AND RESR_NO=@OtaResrNo";
                                    sCmd.CommandText = SqlQry;
                                    sCmd.ExecuteNonQuery();
                                }

                                CommissionAmt = (objCommission.CommissionAmount == null ? "" : objCommission.CommissionAmount.ToString());
                                // CommissionTaxes is dereferenced without a null check; a null
                                // value throws and, via the catch, skips the insert.
                                Tax2 = (objCommission.CommissionTaxes.Tax2 == null ? "" : objCommission.CommissionTaxes.Tax2.ToString());
                                Tax3 = (objCommission.CommissionTaxes.Tax3 == null ? "" : objCommission.CommissionTaxes.Tax3.ToString());
                                Tax4 = (objCommission.CommissionTaxes.Tax4 == null ? "" : objCommission.CommissionTaxes.Tax4.ToString());
                                Tax5 = (objCommission.CommissionTaxes.Tax5 == null ? "" : objCommission.CommissionTaxes.Tax5.ToString());
                                Tax6 = (objCommission.CommissionTaxes.Tax6 == null ? "" : objCommission.CommissionTaxes.Tax6.ToString());

                                // The commission amount is split into a base and a remainder. For
                                // example, 1180 gives BaseAmt 1180 / 118 × 100 = 1000 and GstAmt
                                // 180, stored as COMMIS_AMT and TAX1. An empty amount gives 0 for
                                // both.
                                double BaseAmt = CommissionAmt == "" ? 0d : Convert.ToDouble(CommissionAmt) / 118d * 100d;
                                double GstAmt = CommissionAmt == "" ? 0d : Convert.ToDouble(CommissionAmt) - BaseAmt;

                                // An empty GstPartyId is replaced with the text "NULL" before it
                                // is bound as OTA_ID.
                                if (GstPartyId == "") GstPartyId = NullVal;

                                SqlQry = "INSERT INTO FO_RESERVE_OTA (COMPANY_ID,RESR_NO,COMMIS_AMT,TAX1,TAX2,TAX3,TAX4,TAX5,TAX6,OTA_ID,REF_NO,STATUS) VALUES(" +
                                    "@OtaCompId,@OtaResrNo,@OtaCommisAmt,@OtaTax1,@OtaTax2,@OtaTax3,@OtaTax4,@OtaTax5,@OtaTax6,@OtaId,@OtaRefNo,@OtaStatus )";
                                fnAddSqlParam(sCmd, lstParams, "@OtaCommisAmt", BaseAmt);
                                fnAddSqlParam(sCmd, lstParams, "@OtaTax1", GstAmt);
                                fnAddSqlParam(sCmd, lstParams, "@OtaTax2", Tax2 == "" ? null : Tax2);
                                fnAddSqlParam(sCmd, lstParams, "@OtaTax3", Tax3 == "" ? null : Tax3);
                                fnAddSqlParam(sCmd, lstParams, "@OtaTax4", Tax4 == "" ? null : Tax4);
                                fnAddSqlParam(sCmd, lstParams, "@OtaTax5", Tax5 == "" ? null : Tax5);
                                fnAddSqlParam(sCmd, lstParams, "@OtaTax6", Tax6 == "" ? null : Tax6);
                                fnAddSqlParam(sCmd, lstParams, "@OtaId", GstPartyId ?? "");
                                fnAddSqlParam(sCmd, lstParams, "@OtaRefNo", UniqueId ?? "");
                                fnAddSqlParam(sCmd, lstParams, "@OtaStatus", iStatus);
                                sCmd.CommandText = SqlQry;
                                sCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                fnRemoveSqlParams(sCmd, lstParams);
            }
            return sRet;
        }

        /// <summary>
        /// Binds a C# null as DBNull.Value, so callers can pass null to store SQL NULL. The
        /// parameter type is inferred from the value's runtime type. The parameter is recorded in
        /// lstParams as well as on the command, so fnRemoveSqlParams can later detach exactly the
        /// parameters this caller added.
        /// </summary>
        private SqlParameter fnAddSqlParam(SqlCommand sCmd, List<SqlParameter> lstParams, string ParamNm, object ParamVal)
        {
            SqlParameter objParam = new SqlParameter(ParamNm, ParamVal ?? DBNull.Value);
            sCmd.Parameters.Add(objParam);
            lstParams.Add(objParam);
            return objParam;
        }

        /// <summary>
        /// Detaches only the parameters listed, leaving any others on the shared command in place.
        /// The Contains check skips ones already removed, so calling this twice, as the finally
        /// blocks do after per-row removal, does no harm. Clearing the list lets it be reused for
        /// the next statement.
        /// </summary>
        private void fnRemoveSqlParams(SqlCommand sCmd, List<SqlParameter> lstParams)
        {
            foreach (SqlParameter objParam in lstParams)
            {
                if (sCmd.Parameters.Contains(objParam))
                    sCmd.Parameters.Remove(objParam);
            }
            lstParams.Clear();
        }
    }
}
