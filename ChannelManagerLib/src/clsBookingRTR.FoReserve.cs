namespace ChannelManagerLib
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.SqlClient;
    using System.Net.Http;
    using System.Text;
    using System.Xml;
    using CommonFunction;
    using EncryptDecypt;
    using Newtonsoft.Json;

    public partial class clsBookingRTR
    {
        private bool CreateFoReserve(DataTable _dtTrfLog, int intReInst, SqlCommand cmdTran, GreenwichMeanTime objGlobTime, clsCommonData objCmnData)
        {
            XmlDocument document = new XmlDocument();
            int num = 0;
            string strSql = string.Empty;
            string str2 = string.Empty;
            bool isResDate = false;
            string text1 = string.Empty;
            string text2 = string.Empty;
            string str9 = string.Empty;
            StringBuilder builder = new StringBuilder();
            this.CRSUserID = this.crGdsCode;
            this.strComPmsId = this.crCompanyCode;
            this.wsStat = 1;
            this.wsConvr = 1M;
            this.strTravPmsId = this.crTrvAgentCode;
            string sTimeZone = "";
            string s = objGlobTime.fnGetGMTTime(this.crCompanyID, this.crConString, "1");
            string strUpdateTime = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.TimeLy, s, ref sTimeZone);
            string strRTime = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.TimeWw, s, ref sTimeZone);
            if (this.wsGcntr == "")
            {
                this.crSql = " SELECT COUNTRY_ID FROM MST_COMPANY WHERE COMPANY_ID='" + this.crCompanyID + "'";
                cmdTran.CommandText = this.crSql;
                this.wsGcntr = cmdTran.ExecuteScalar().ToString().Trim();
            }
            num = (this.wsAdl + this.wsCh1) + this.wsCh2 + this.wsCh3;
            this.wsTrcnt = this.fnGetNewTariffCount(this.crCompanyID, this.wsRmty.Trim(), num, this.wsCurid, this.wsRtty, this.wsAdt, this.wsAdl, 0, 0, cmdTran);
            this.wsPlnid = objCmnData.getPlanTrf(this.crCompanyID, this.wsRmty.Trim(), this.wsRtty, this.wsCurid, wsInit.csDate.wFormatDate(this.wsAdt), cmdTran, this.IsDBool);
            try
            {
                DataTable table = objCmnData.fnRetPlanId(cmdTran, this.crCompanyID, this.wsRmty.Trim(), this.wsRtty, this.wsCurid, this.crArrival, this.crDeparture);
                if ((table != null) && (table.Rows.Count > 0))
                {
                    this.wsPlnid = table.Rows[0]["DPlanId"].ToString().Trim();
                    if (table.Rows[0]["DPlanAmt"].ToString().Trim() != "")
                    {
                        this.wsPlnAmt = Convert.ToDouble(table.Rows[0]["DPlanAmt"].ToString().Trim());
                    }
                    if (table.Rows[0]["DPlanCAmt"].ToString().Trim() != "")
                    {
                        this.wsPcam1 = Convert.ToDouble(table.Rows[0]["DPlanCAmt"].ToString().Trim());
                    }
                    if (table.Rows[0]["DPlanCAmt2"].ToString().Trim() != "")
                    {
                        this.wsPcam2 = Convert.ToDouble(table.Rows[0]["DPlanCAmt2"].ToString().Trim());
                    }
                    if (table.Rows[0]["DPlanCAmt3"].ToString().Trim() != "")
                    {
                        this.wsPcam3 = Convert.ToDouble(table.Rows[0]["DPlanCAmt3"].ToString().Trim());
                    }
                }
            }
            catch (Exception exception)
            {
                try
                {
                    new ClsDataBaseLog().fnCreateLogtoDB(exception.Message.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                this.wsDisFood = objCmnData.fnCheckPackageApplicable(this.crCompanyID, cmdTran, this.crArrival, this.IsTrfYrAppl, this.IsDBool, this.crRoomType, this.crRateCode, this.crCurrency);
            }
            catch (Exception exception3)
            {
                try
                {
                    new ClsDataBaseLog().fnCreateLogtoDB(exception3.Message.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception)
                {
                }
            }
            #region Modify Booking
            if ((this.wsReqTy == 2) && (this.wsResty.Trim() == "E"))
            {
                this.SQL = "Select * From Fo_Reserve Where Company_ID = '" + this.crCompanyID + "'";
                if (this.W3_IND == 1)
                {
                    this.SQL = this.SQL + " And R_No = " + this.wsPmEno;
                }
                this.SQL = this.SQL + " And Reserve_No = " + this.wsPmrno;
                cmdTran.CommandText = this.SQL;
                SqlDataAdapter adapter = new SqlDataAdapter(cmdTran);
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                if (dataSet.Tables[0].Rows.Count <= 0)
                {
                    return false;
                }
                cmdTran.CommandText = " Update FO_RESERVE set A_Dt = Update_Dt where  Company_Id = '" + this.crCompanyID.Trim() + "' and  Reserve_No = " + this.wsPmrno + " and A_Dt is null";
                cmdTran.ExecuteNonQuery();
                if (intReInst != 0)
                {
                    this.SQL = "INSERT INTO FO_RESERVE2(COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,U_BY,U_DT,RES_TY,B_DT,U_RES)  SELECT COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,UPDATE_BY,UPDATE_DT," + this.wsRes_Ty + ",'" + this.wsReInstB_Dt + "','" + this.wsReInst_Rson + "' FROM FO_RESERVE Where Company_Id = '" + this.crCompanyID.Trim() + "' and Reserve_No =' " + this.wsPmrno + "'";
                    cmdTran.CommandText = this.SQL;
                    cmdTran.ExecuteNonQuery();
                }
                this.SQL = "";
                this.SQL = " SELECT COUNT(*)AS COUNT FROM FO_RESERVE A  INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT  AND A.Reserve_No = " + this.wsPmrno + " where A.Company_Id = '" + this.crCompanyID.Trim() + "'";
                cmdTran.CommandText = this.SQL;
                this.cnt = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                if (this.cnt == 0)
                {
                    cmdTran.CommandText = "Insert Into FO_RESERVE1  Select * from FO_RESERVE Where Company_Id = '" + this.crCompanyID.Trim() + "' and Reserve_No =' " + this.wsPmrno + "'";
                    cmdTran.ExecuteNonQuery();
                }
                builder.Append("Update Fo_Reserve set ");
                builder.Append(" Room_Ty_Id='" + this.wsRmty.Trim() + "',");
                builder.Append("Arrival_Dt='" + wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Jump) + "',");
                builder.Append("Arrival_Tm='" + this.wsAtm.Trim() + "',");
                if (this.wsAfl.Trim() != "")
                {
                    builder.Append("Arrival_Flight=LEFT('" + this.wsAfl + "',30),");
                }
                else
                {
                    builder.Append("Arrival_Flight=NULL,");
                }
                builder.Append("Departure_Dt='" + wsInit.csDate.wFormatDate(this.wsDdt, wsInit.csDate.wDateFormat.Jump) + "',");
                builder.Append("Departure_Tm='" + this.wsDtm.Trim() + "',");
                if (this.wsDfl.Trim() != "")
                {
                    builder.Append("Departure_Flight=LEFT('" + this.wsDfl + "',30),");
                }
                else
                {
                    builder.Append("Departure_Flight=NULL,");
                }
                builder.Append("Reserve_Rooms=" + this.wsRms + ",");
                builder.Append("Pax=" + num + ",");
                builder.Append("Adult=" + this.wsAdl + ",");
                builder.Append("Child=" + this.wsCh1 + ",");
                builder.Append("Ch_2=" + this.wsCh2 + ",");
                builder.Append("Ch_3=" + this.wsCh3 + ",");
                if (this.J1_IND == 1)
                {
                    builder.Append("A4_Ind='" + this.wsInf + "',");
                }
                else
                {
                    builder.Append("A4_Ind=NULL,");
                }
                builder.Append("Guest_Id=" + this.wsPGid + ",");
                builder.Append("Gend_Id='" + this.wsGgend.Trim() + "',");
                if (this.strComPmsId.Trim() != "")
                {
                    builder.Append("Guest_Party_Id='" + this.strComPmsId + "',");
                }
                else
                {
                    builder.Append("Guest_Party_Id=NULL,");
                }
                if (this.wsCnm.Trim() != "")
                {
                    builder.Append("GUEST_PARTY_NM=LEFT('" + this.wsCnm + "',40),");
                }
                else
                {
                    builder.Append("GUEST_PARTY_NM=NULL,");
                }
                builder.Append("Guest1_Title_Id='" + this.wsGtit.Trim() + "',");
                if (((this.DefaultNameInd == 1) || (this.DefaultNameInd == 0)))
                {
                    if (((this.wsGlnm.Trim() != "") && (this.wsGfnm.Trim() != "")))
                    {
                        strSql = this.wsGlnm.Trim() + ", " + this.wsGfnm.Trim();
                    }
                    else if ((this.wsGlnm.Trim() != ""))
                    {
                        strSql = this.wsGlnm.Trim() + ", ";
                    }
                    else if ((this.wsGfnm.Trim() != ""))
                    {
                        strSql = this.wsGfnm.Trim();
                    }
                    builder.Append("Guest1_NM=LEFT('" + strSql + "',40),");
                }
                else if ((this.DefaultNameInd == 2))
                {
                    builder.Append("Guest1_NM=LEFT('" + this.wsGfnm.Trim() + " " + this.wsGlnm.Trim() + "',40),");
                }
                if (((this.DefaultNameInd == 1) || (this.DefaultNameInd == 2)))
                {
                    builder.Append("C2_N1=LEFT('" + this.wsGfnm + "',30),");
                    builder.Append("C2_N2=LEFT('" + this.wsGlnm + "',25),");
                }
                if ((this.DefaultNameInd == 1))
                {
                    if (((this.wsBlnm.Trim() != "") && (this.wsBfnm.Trim() != "")))
                    {
                        str2 = this.wsBlnm.Trim() + ", " + this.wsBfnm.Trim();
                    }
                    else if ((this.wsBlnm.Trim() != ""))
                    {
                        str2 = this.wsBlnm.Trim();
                    }
                    else if ((this.wsBfnm.Trim() != ""))
                    {
                        str2 = this.wsBfnm.Trim();
                    }
                }
                else if ((this.DefaultNameInd == 2))
                {
                    str2 = this.wsBfnm.Trim() + " " + this.wsBlnm.Trim();
                }
                else if ((this.DefaultNameInd == 0))
                {
                    str2 = this.wsBfnm.Trim() + " " + this.wsBlnm.Trim();
                }
                if (this.wsGa1.Trim() != "")
                {
                    builder.Append("Add1=LEFT('" + this.wsGa1 + "',40),");
                }
                if (this.wsGa2.Trim() != "")
                {
                    builder.Append("Add2=LEFT('" + this.wsGa2 + "',40),");
                }
                if (this.wsGa3.Trim() != "")
                {
                    builder.Append("Add3=LEFT('" + this.wsGa3 + "',40),");
                }
                if (this.wsGcity.Trim() != "")
                {
                    builder.Append("Place=LEFT('" + this.wsGcity + "',25),");
                }
                if (this.wsGzip.Trim() != "")
                {
                    builder.Append("Pin_Cd=LEFT('" + this.wsGzip + "',10),");
                }
                builder.Append("Country_Id=LEFT('" + this.wsGcntr + "',4),");
                if (this.wsGmob.Trim() != "")
                {
                    builder.Append("Tel=LEFT('" + this.wsGmob + "',40),");
                }
                if (this.wsGeml.Trim() != "")
                {
                    builder.Append("EMail=LEFT('" + this.wsGeml + "',200),");
                }
                if (this.wsGrtel.Trim() != "")
                {
                    builder.Append("Mobile=LEFT('" + this.wsGrtel + "',40),");
                }
                if (str2.Trim() != "")
                {
                    builder.Append("Cont_NM=LEFT('" + str2 + "',40),");
                }
                if (this.wsBa1.Trim() != "")
                {
                    builder.Append("Cont_Add1=LEFT('" + this.wsBa1 + "',40),");
                }
                if (this.wsBa2.Trim() != "")
                {
                    builder.Append("Cont_Add2=LEFT('" + this.wsBa2 + "',40),");
                }
                if (this.wsBa3.Trim() != "")
                {
                    builder.Append("Cont_Add3=LEFT('" + this.wsBa3 + "',40),");
                }
                if (this.wsBcity.Trim() != "")
                {
                    builder.Append("Cont_Place=LEFT('" + this.wsBcity + "',25),");
                }
                if (this.wsBzip.Trim() != "")
                {
                    builder.Append("Cont_Pin_Cd=LEFT('" + this.wsBzip + "',10),");
                }
                if (this.wsBrtel.Trim() != "")
                {
                    builder.Append("Cont_Tel=LEFT('" + this.wsBrtel + "',40),");
                }
                if (this.wsBeml.Trim() != "")
                {
                    builder.Append("Cont_EMail=LEFT('" + this.wsBeml + "',40),");
                }
                if (this.wsRemr1.Trim() != "")
                {
                    builder.Append("Sp_Instruct=LEFT('" + this.wsRemr1.Replace("\n", "\r\n") + "',800),");
                }
                if (this.wsRemr2.Trim() != "")
                {
                    builder.Append("Sp_Message=LEFT('" + this.wsRemr2.Replace("\n", "\r\n") + "',800),");
                }
                if (this.wsCheckin.Trim() != "")
                {
                    builder.Append("H2_NM=LEFT('" + this.wsCheckin.Replace("\n", "\r\n") + "',300),");
                }
                if (this.wsRemr3.Trim() != "")
                {
                    builder.Append("Rem2=LEFT('" + this.wsRemr3.Replace("\n", "\r\n") + "',240),");
                }
                else if (this.wsFoIns.Trim() != "")
                {
                    builder.Append("Rem2=LEFT('" + this.wsFoIns.Replace("\n", "\r\n") + "',240),");
                }
                if (this.wsVstSts.Trim() != "")
                {
                    builder.Append("Ps_Nar='" + this.wsVstSts.Replace("\n", "\r\n") + "',");
                }
                else if (this.wsPsNar != "")
                {
                    builder.Append("PS_NAR='" + this.wsPsNar + "',");
                }
                else
                {
                    builder.Append("PS_NAR=NULL,");
                }
                builder.Append("Busin_Source_Id='" + this.wsBsrc + "',");
                builder.Append("Mark_Segmnt_Id='" + this.wsMksgt + "',");
                if (this.wsGTy.Trim() != "")
                {
                    builder.Append("Guest_ty_id='" + this.wsGTy + "',");
                }
                if (this.wsGrp.Trim() != "")
                {
                    builder.Append("d2_no=" + this.wsGrp + ",");
                }
                else
                {
                    builder.Append("d2_no=NULL,");
                }
                if (this.wsGTax.Trim() != "")
                {
                    builder.Append("DYN1='" + this.wsGTax + "',");
                }
                else
                {
                    builder.Append("DYN1=NULL,");
                }
                if (this.wsPBillNo.Trim() != "")
                {
                    builder.Append("DYN1_ID='" + this.wsPBillNo + "',");
                }
                else
                {
                    builder.Append("DYN1_ID=NULL,");
                }
                if (this.wsUPLN.Trim() != "")
                {
                    builder.Append("UPLN='" + this.wsUPLN + "',");
                }
                else
                {
                    builder.Append("UPLN=NULL,");
                }
                if (this.wsAt1Dt.Trim() != "")
                {
                    builder.Append("AT1_DT='" + wsInit.csDate.wFormatDate(this.wsAt1Dt, wsInit.csDate.wDateFormat.Jump, true) + "',");
                }
                else
                {
                    builder.Append("AT1_DT=NULL,");
                }
                if (this.wsED.Trim() != "")
                {
                    builder.Append("E_D='" + wsInit.csDate.wFormatDate(this.wsED, wsInit.csDate.wDateFormat.Jump, true) + "',");
                }
                else
                {
                    builder.Append("E_D=NULL,");
                }
                if (this.wsRTCLS.Trim() != "")
                {
                    builder.Append("RATE_CLASS_TYPE='" + this.wsRTCLS + "',");
                }
                else
                {
                    builder.Append("RATE_CLASS_TYPE=NULL,");
                }
                if (this.wsSalp.Trim() != "")
                {
                    builder.Append("sale_p_id='" + this.wsSalp + "',");
                }
                if (this.wsBinst.Trim() != "")
                {
                    builder.Append("Bill_Inst_Id='" + this.wsBinst + "',");
                }
                builder.Append("Tariff=" + this.wsTramt + ",");
                builder.Append("Tariff_Occup_For=" + this.wsTrcnt + ",");
                builder.Append("Tariff_Disc_Per=" + this.wsTrdp + ",");
                builder.Append("Tariff_Disc_Amt=" + this.wsTrda + ",");
                if (this.wsTrdn.Trim() != "")
                {
                    builder.Append("Disc_Ty_Id=LEFT('" + this.wsTrdn + "',80),");
                }
                builder.Append("DISC_LIQR=" + this.wsTrdaF + ",");
                if (this.wsPlnid != "")
                {
                    builder.Append("Plan_Id='" + this.wsPlnid + "',");
                }
                builder.Append("Extra_Adl_Chr=" + this.wsEaamt + ",");
                builder.Append("Extra_Child_Chr=" + this.wsEcam1 + ",");
                builder.Append("Tariff_Forn=" + this.wsTramt_f + ",");
                builder.Append("Extra_Adult_Forn=" + this.wsEaamt_f + ",");
                builder.Append("Extra_Child_Forn=" + this.wsEcam1_f + ",");
                builder.Append("Rate_Ty_Id='" + this.wsRtty + "',");
                builder.Append("Currency_Id='" + this.wsCurid + "',");
                if (this.wsUpRms.Trim() != "")
                {
                    builder.Append("REGN_ID=LEFT('" + this.wsUpRms + "',8),");
                }
                else
                {
                    builder.Append("REGN_ID=NULL,");
                }
                if (this.wsUpResTy.Trim() != "")
                {
                    builder.Append("A6_IND='" + this.wsUpResTy + "',");
                }
                else
                {
                    builder.Append("A6_IND=NULL,");
                }
                if (this.wsUpRes.Trim() != "")
                {
                    builder.Append("N_NM=LEFT('" + this.wsUpRes + "',20),");
                }
                else
                {
                    builder.Append("N_NM=NULL,");
                }
                builder.Append("Conv_Rate='" + this.wsConvr + "',");
                builder.Append("Reserve_Status='" + this.wsStat + "',");
                builder.Append("Reserve_Ty='" + this.wsStat + "',");
                if (this.wsCa1.Trim() != "")
                {
                    builder.Append("CAdd1=LEFT('" + this.wsCa1 + "',40),");
                }
                if (this.wsCa2.Trim() != "")
                {
                    builder.Append("CAdd2=LEFT('" + this.wsCa2 + "',40),");
                }
                if (this.wsCa3.Trim() != "")
                {
                    builder.Append("CAdd3=LEFT('" + this.wsCa3 + "',40),");
                }
                if (this.wsCcity.Trim() != "")
                {
                    builder.Append("CPlace=LEFT('" + this.wsCcity + "',25),");
                }
                if (this.wsCzip.Trim() != "")
                {
                    builder.Append("CPin_Cd=LEFT('" + this.wsCzip + "',10),");
                }
                if (this.wsCtel1.Trim() != "")
                {
                    builder.Append("CTel=LEFT('" + this.wsCtel1 + "',40),");
                }
                if (this.wsPaymd.Trim() != "")
                {
                    builder.Append("Payment_Mode_Id='" + this.wsPaymd + "',");
                }
                if (this.wsCcid.Trim() != "")
                {
                    builder.Append("CCard_Party_Id='" + this.wsCcid + "',");
                }
                if (this.wsCcno.Trim() != "")
                {
                    builder.Append("CCard_No=LEFT('" + this.wsCcno + "',20),");
                }
                if (this.wsCcedt.Trim() != "")
                {
                    builder.Append("CCard_Exp_Dt='" + wsInit.csDate.wFormatDate(this.wsCcedt, wsInit.csDate.wDateFormat.Jump) + "',");
                }
                else
                {
                    builder.Append("CCard_Exp_Dt=NULL,");
                }
                builder.Append("Dob=NULL,");
                builder.Append("Lang_Id='" + this.sLanguage + "',");
                builder.Append("Cntry_Res_Id='" + this.wsGNat + "',");
                if ((this.JJ_IND == 1 || this.JJ_IND == 2) && this.K2_IND != 2)
                {
                    if (this.wsPkChrg)
                    {
                        builder.Append("A5_IND=1,");
                    }
                    else if (this.wsPkup)
                    {
                        builder.Append("A5_IND=2,");
                    }
                    if (this.wsDpChrg)
                    {
                        builder.Append("A1_IND=1,");
                    }
                    else if (this.wsDrop)
                    {
                        builder.Append("A1_IND=2,");
                    }
                }
                if (this.J2_IND == 1)
                {
                    builder.Append("C8_ID=" + (this.strBkPmsId != "" ? this.strBkPmsId : "NULL") + ",");
                }
                if (this.wsTNT_DT != "")
                {
                    builder.Append("Cr_C_Dt='" + wsInit.csDate.wFormatDate(this.wsTNT_DT, wsInit.csDate.wDateFormat.Jump) + "',");
                }
                else
                {
                    builder.Append("Cr_C_Dt=NULL,");
                }
                builder.Append("L_No=NULL,");
                builder.Append("UPDATE_BY='" + this.CRSUserID + "',");
                builder.Append("UPDATE_DT=" + strUpdateTime + ",");
                builder.Append("A_DT=" + strUpdateTime + ",");
                if (this.wsGuestSta.Trim() != "")
                {
                    builder.Append("Guest_status_Id='" + this.wsGuestSta + "',");
                }
                if (this.wschannel != "")
                {
                    builder.Append("M_Ind='" + this.wschannel + "',");
                }
                if (this.wsvoucherNo != "")
                {
                    builder.Append("Rem1=LEFT('" + this.wsvoucherNo + "',80),");
                }
                builder.Append("O_Nm=LEFT('" + this.wsRefNo + "',40),");
                if (this.wsProm != "")
                {
                    builder.Append("B1_ID=LEFT('" + this.wsProm + "',100),");
                }
                if (this.wsRtFix != 0)
                {
                    builder.Append("F2_ID=NULL,");
                }
                else
                {
                    builder.Append("F2_ID=1,");
                }
                if (this.wsResMode != "")
                {
                    builder.Append("RESV_MODE_ID='" + this.wsResMode + "',");
                }
                builder.Append("Trv_Agent_Id='" + this.strTravPmsId.Trim() + "',");
                if (this.VBLKNO != 0L)
                {
                    builder.Append("Rm_Blk_No=" + this.VBLKNO + ",");
                }
                else
                {
                    builder.Append("Rm_Blk_No=NULL,");
                }
                if (this.wsSourceID != "")
                {
                    builder.Append("G1_ID= '" + this.wsSourceID.Trim() + "',");
                }
                builder.Append("BS=NULL,");
                if (this.wsTrdty.Trim() != "")
                {
                    builder.Append("B2_ID= '" + this.wsTrdty.Trim() + "', ");
                }
                else
                {
                    builder.Append("B2_ID=NULL, ");
                }
                if (this.wsCrDR_A != 0.0)
                {
                    builder.Append(" DR_A=" + this.wsCrDR_A + ",");
                }
                else
                {
                    builder.Append(" DR_A=NULL,");
                }
                if (this.wsCrDR_D.Trim() != "")
                {
                    builder.Append(" DR_D= '" + wsInit.csDate.wFormatDate(this.wsCrDR_D, wsInit.csDate.wDateFormat.Jump) + "',");
                }
                else
                {
                    builder.Append(" DR_D=NULL,");
                }
                if (this.wsCmpl_Rem.Trim() != "")
                {
                    builder.Append(" A2_RM= LEFT('" + this.wsCmpl_Rem + "',20),");
                }
                else
                {
                    builder.Append(" A2_RM=NULL,");
                }
                if (this.wsDisFood != 0)
                {
                    builder.Append(" DISC_FOOD=" + this.wsDisFood + ", ");
                }
                else
                {
                    builder.Append(" DISC_FOOD=NULL,");
                }
                if (this.wsSharer != "")
                {
                    builder.Append(" SH_IND=" + this.wsSharer + " ");
                }
                else
                {
                    builder.Append(" SH_IND=NULL, A3_NO=NULL ");
                }
                builder.Append(" ,PLAN_AMT=" + this.wsPlnAmt);
                builder.Append(" ,PLAN_AMT_FORN=" + this.wsPlnAmt_f);
                builder.Append(" ,PL_C=" + this.wsPcam1);
                builder.Append(" ,PL_C_F=" + this.wsPcam1_f);
                builder.Append(" ,A3_1=NULL");
                if (this.wsC5Id != 0)
                {
                    builder.Append(" ,C5_ID=1");
                }
                else
                {
                    builder.Append(" ,C5_ID=NULL");
                }
                if (this.wsK_Ind != 0)
                {
                    builder.Append(" ,K_IND=1");
                }
                else
                {
                    builder.Append(" ,K_IND=NULL");
                }
                if (this.wsGr_Ldr != 0)
                {
                    builder.Append(" ,C4_ID=1");
                }
                else
                {
                    builder.Append(" ,C4_ID=NULL");
                }
                if (this.wsVisitPurpose != "")
                {
                    builder.Append(" ,H1_ID='" + this.wsVisitPurpose + "'");
                }
                else
                {
                    builder.Append(" ,H1_ID=NULL");
                }
                builder.Append(" WHERE ");
                builder.Append(" Company_Id='" + this.crCompanyID + "' AND");
                builder.Append(" R_No= " + this.wsPmEno + " AND");
                builder.Append(" Reserve_No= " + this.wsPmrno);
                cmdTran.CommandText = builder.ToString();
                cmdTran.ExecuteNonQuery();
            }
            #endregion
            #region Create Booking
            string wsTime = objCmnData.fnGetGlobalTime(cmdTran, this.crCompanyID);
            string[] strArray2 = wsTime.ToString().Split(new char[] { ' ' });
            wsTime = strArray2[1].ToString().Replace(':', '.').Substring(0, 5);
            if ((this.wsReqTy == 1) || (this.wsResty.Trim() == "N"))
            {
                #region Insert Booking
                text1 = text1 + "Company_Id,";
                text2 = text2 + "'" + this.crCompanyID + "',";
                if (this.W3_IND == 1)
                {
                    text1 = text1 + "R_No,";
                    text2 = text2 + this.wsPmEno + ",";
                }
                text1 = text1 + "Reserve_No,Reserve_Dt,Reserve_Tm,Reserve_By,";
                text2 = text2 + this.wsPmrno + "," + strRTime + "," + wsTime + ",'" + this.CRSUserID.Trim() + "',";
                text1 = text1 + "Room_Ty_Id,Arrival_Dt,Arrival_Tm,Arrival_Flight,Departure_Dt,Departure_Tm,Departure_Flight,Reserve_Rooms,Pax,Adult,Child,Ch_2,Ch_3,";
                num = (this.wsAdl + this.wsCh1) + this.wsCh2 + this.wsCh3;
                text2 = text2 + "'" + this.wsRmty.Trim() + "','" + wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Jump) + "','" + this.wsAtm.Trim() + "',";
                if (this.wsAfl != "")
                {
                    text2 = text2 + "LEFT('" + this.wsAfl + "',30),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                text2 = text2 + "'" + wsInit.csDate.wFormatDate(this.wsDdt, wsInit.csDate.wDateFormat.Jump) + "','" + this.wsDtm.Trim() + "',";
                if (this.wsDfl != "")
                {
                    text2 = text2 + "LEFT('" + this.wsDfl.Trim() + "',30),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                text2 = text2 + this.wsRms + "," + num + ",";
                text2 = string.Concat(new object[]
				{
					text2, 
					this.wsAdl, 
					",", 
					this.wsCh1, 
					",", 
					this.wsCh2, 
					",", 
					this.wsCh3, 
					","
				});
                if (this.J1_IND == 1)
                {
                    text1 = text1 + "A4_Ind,";
                    text2 = text2 + this.wsInf + ",";
                }
                else
                {
                    text1 = text1 + "A4_Ind,";
                    text2 = text2 + "NULL,";
                }
                text1 = text1 + "Guest_Id,Gend_Id,Guest_Party_Id,GUEST_PARTY_NM,Guest1_Title_Id,Guest1_NM,";
                text2 = text2 + this.wsPGid + ",";
                if (this.wsGgend.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsGgend.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.strComPmsId.Trim() != "")
                {
                    text2 = text2 + "'" + this.strComPmsId.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsCnm.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsCnm + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (((this.DefaultNameInd == 1) || (this.DefaultNameInd == 0)))
                {
                    if (((this.wsGlnm.Trim() != "") && (this.wsGfnm.Trim() != "")))
                    {
                        strSql = this.wsGlnm.Trim() + ", " + this.wsGfnm.Trim();
                    }
                    else if ((this.wsGlnm.Trim() != ""))
                    {
                        strSql = this.wsGlnm.Trim() + ", ";
                    }
                    else if ((this.wsGfnm.Trim() != ""))
                    {
                        strSql = this.wsGfnm.Trim();
                    }
                }
                else if ((this.DefaultNameInd == 2))
                {
                    strSql = this.wsGfnm.Trim() + " " + this.wsGlnm.Trim();
                }
                text2 = text2 + "'" + this.wsGtit.Trim() + "',LEFT('" + strSql.Trim() + "',40),";
                if (((this.DefaultNameInd == 1) || (this.DefaultNameInd == 2)))
                {
                    text1 = text1 + "C2_N1,C2_N2,";
                    if (this.wsGfnm != "")
                    {
                        text2 = text2 + "LEFT('" + this.wsGfnm + "',30),";
                    }
                    else
                    {
                        text2 = text2 + "NULL,";
                    }
                    text2 = text2 + "LEFT('" + this.wsGlnm + "',25),";
                }
                if ((this.DefaultNameInd == 1))
                {
                    if (((this.wsBlnm.Trim() != "") && (this.wsBfnm.Trim() != "")))
                    {
                        str2 = this.wsBlnm.Trim() + ", " + this.wsBfnm.Trim();
                    }
                    else if ((this.wsBlnm.Trim() != ""))
                    {
                        str2 = this.wsBlnm.Trim();
                    }
                    else if ((this.wsBfnm.Trim() != ""))
                    {
                        str2 = this.wsBfnm.Trim();
                    }
                }
                else if ((this.DefaultNameInd == 2))
                {
                    str2 = this.wsBfnm.Trim() + " " + this.wsBlnm.Trim();
                }
                else if ((this.DefaultNameInd == 0))
                {
                    str2 = this.wsBfnm.Trim() + " " + this.wsBlnm.Trim();
                }
                text1 = text1 + "Add1,Add2,Add3,Place,Pin_Cd,Country_Id,Tel,EMail,Mobile,Cont_NM,Cont_Add1,Cont_Add2,Cont_Add3,";
                text1 = text1 + "Cont_Place,Cont_Pin_Cd,Cont_Tel,Cont_EMail,Sp_Instruct,Sp_Message,Busin_Source_Id,";
                text1 = text1 + "Mark_Segmnt_Id,Guest_ty_id,BILL_INST_ID,d2_no,sale_p_id,";
                text1 = text1 + "Tariff,Tariff_Occup_For,Tariff_Disc_Per,Tariff_Disc_Amt,Disc_Ty_Id,DISC_LIQR,Plan_Id,";
                text1 = text1 + "Extra_Adl_Chr,Extra_Child_Chr,Rate_Ty_Id,REGN_ID,A6_IND,N_NM, Currency_Id, Conv_Rate,";
                text1 = text1 + "Reserve_Status,Reserve_Ty,CAdd1,CAdd2,";
                text1 = text1 + "CAdd3,CPlace,CPin_Cd,CTel,Payment_Mode_Id,CCard_Party_Id,CCard_No,CCard_Exp_Dt,Dob,";
                text1 = text1 + "Lang_Id,Cntry_Res_Id,";
                if (this.wsGa1.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsGa1.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsGa2.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsGa2.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsGa3.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsGa3.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsGcity.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsGcity.Trim() + "',25),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsGzip.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsGzip.Trim() + "',10),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsGcntr != "")
                {
                    text2 = text2 + "Left('" + this.wsGcntr + "',4),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsGmob.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsGmob.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsGeml.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsGeml.Trim() + "',200),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsGrtel.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsGrtel.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (str2.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + str2.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsBa1.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsBa1.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsBa2.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsBa2.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsBa3.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsBa3.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsBcity.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsBcity.Trim() + "',25),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsBzip.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsBzip.Trim() + "',10),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsBrtel.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsBrtel.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsBeml.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsBeml.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsRemr1.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsRemr1.Replace("\n", "\r\n") + "',800),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsRemr2.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsRemr2.Replace("\n", "\r\n") + "',800),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsBsrc.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsBsrc.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsMksgt.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsMksgt.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsGTy.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsGTy.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsBinst.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsBinst.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsGrp.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsGrp.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsSalp.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsSalp.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                text2 = text2 + "'" + this.wsTramt + "','" + this.wsTrcnt + "',";
                if (this.wsTrdp != 0f)
                {
                    text2 = text2 + this.wsTrdp + ",";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsTrda != 0f)
                {
                    text2 = text2 + this.wsTrda + ",";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsTrdn != "")
                {
                    text2 = text2 + "LEFT('" + this.wsTrdn + "',80),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsTrdaF != 0f)
                {
                    text2 = text2 + this.wsTrdaF + ",";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                text2 = text2 + "'" + this.wsPlnid + "',";
                if (this.wsEaamt != 0.0)
                {
                    text2 = text2 + this.wsEaamt + ",";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsEcam1 != 0.0)
                {
                    text2 = text2 + this.wsEcam1 + ",";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                text2 = text2 + "'" + this.wsRtty + "',";
                if (this.wsUpRms.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsUpRms.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsUpResTy.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsUpResTy.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsUpRes.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsUpRes.Trim() + "',20),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                text2 = text2 + "'" + this.wsCurid + "',";
                if (this.wsConvr != 0M)
                {
                    text2 = text2 + this.wsConvr + ",";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                text2 = text2 + this.wsStat + ",'" + this.wsStat + "',";
                if (this.wsCa1.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsCa1.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsCa2.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsCa2.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsCa3.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsCa3.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsCcity.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsCcity + "',25),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsCzip.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsCzip.Trim() + "',10),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsCtel1.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsCtel1.Trim() + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsPaymd.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsPaymd + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsCcid != "")
                {
                    text2 = text2 + "'" + this.wsCcid.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsCcno.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsCcno.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsCcedt.Trim() != "")
                {
                    text2 = text2 + "'" + wsInit.csDate.wFormatDate(this.wsCcedt, wsInit.csDate.wDateFormat.Jump) + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                text2 = text2 + "NULL,'" + this.sLanguage + "','" + this.wsGNat + "',";
                if ((((this.JJ_IND == 1) || (this.JJ_IND == 2)) && (this.K2_IND == 1)))
                {
                    if (this.wsPkChrg)
                    {
                        text1 = text1 + "A5_IND,";
                        text2 = text2 + "'1',";
                    }
                    else if (this.wsPkup)
                    {
                        text1 = text1 + "A5_IND,";
                        text2 = text2 + "'2',";
                    }
                    if (this.wsDpChrg)
                    {
                        text1 = text1 + "A1_IND,";
                        text2 = text2 + "'1',";
                    }
                    else if (this.wsDrop)
                    {
                        text1 = text1 + "A1_IND,";
                        text2 = text2 + "'2',";
                    }
                }
                if (this.J2_IND == 1)
                {
                    text1 = text1 + "C8_ID,";
                    if (this.strBkPmsId != "")
                    {
                        text2 = text2 + strBkPmsId + ",";
                    }
                    else
                    {
                        text2 = text2 + "NULL,";
                    }
                }
                text1 = text1 + "Cr_Loc_ID,Cr_C_Dt,Cr_Reserve_No,L_No,UPDATE_BY,UPDATE_DT,";
                text2 = text2 + "'" + this.wsCrLid.Trim() + "',";
                if (this.wsTNT_DT != "")
                {
                    text2 = text2 + "'" + wsInit.csDate.wFormatDate(this.wsTNT_DT, wsInit.csDate.wDateFormat.Jump) + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                text2 = text2 + "NULL,NULL,";
                text2 = text2 + "'" + this.CRSUserID + "'," + strUpdateTime + ",";
                text1 = text1 + "Guest_status_Id,M_Ind,Rem1,O_Nm,B1_ID,F2_ID,RESV_MODE_ID,";
                text1 = text1 + "Trv_Agent_Id,Rm_Blk_No,";
                text1 = text1 + "Tariff_Forn,Extra_Adult_Forn,Extra_Child_Forn,G1_ID,BS,B2_ID,DISC_FOOD,DR_A,DR_D,A2_RM,SH_IND,A3_NO ";
                if (this.wsGuestSta.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsGuestSta.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wschannel.Trim() != "")
                {
                    text2 = text2 + "'" + this.wschannel.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsvoucherNo.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsvoucherNo + "',80),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsRefNo.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsRefNo + "',40),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsProm.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsProm + "',100),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsRtFix != 0)
                {
                    text2 = text2 + "NULL,";
                }
                else
                {
                    text2 = text2 + "1,";
                }
                if (this.wsResMode.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsResMode.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.strTravPmsId.Trim() != "")
                {
                    text2 = text2 + "'" + this.strTravPmsId.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.VBLKNO != 0L)
                {
                    text2 = text2 + this.VBLKNO + ",";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                text2 = text2 + this.wsTramt_f + ",";
                text2 = text2 + this.wsEaamt_f + ",";
                text2 = text2 + this.wsEcam1_f + ",";
                if (this.wsSourceID.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsSourceID.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                XmlNodeList list = null;
                if (list != null)
                {
                    text2 = text2 + list.Count + ",";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsTrdty.Trim() != "")
                {
                    text2 = text2 + "'" + this.wsTrdty.Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsDisFood != 0)
                {
                    text2 = text2 + this.wsDisFood + ",";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsCrDR_A != 0.0)
                {
                    text2 = text2 + this.wsCrDR_A + ",";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsCrDR_D.Trim() != "")
                {
                    text2 = text2 + "'" + wsInit.csDate.wFormatDate(this.wsCrDR_D, wsInit.csDate.wDateFormat.Jump).Trim() + "',";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsCmpl_Rem.Trim() != "")
                {
                    text2 = text2 + "LEFT('" + this.wsCmpl_Rem + "',20),";
                }
                else
                {
                    text2 = text2 + "NULL,";
                }
                if (this.wsSharer != "")
                {
                    text2 = text2 + this.wsSharer + ",NULL";
                }
                else
                {
                    text2 = text2 + "NULL,NULL";
                }
                text1 = text1 + ",PLAN_AMT,PLAN_AMT_FORN,PL_C,PL_C_F";
                text2 = text2 + "," + this.wsPlnAmt + "," + this.wsPlnAmt_f + "," + this.wsPcam1 + "," + this.wsPcam1_f;
                text1 = text1 + ",A3_1";
                text2 = text2 + ",NULL";
                text1 = text1 + ",C5_ID";
                if (this.wsC5Id == 1)
                {
                    text2 = text2 + "," + this.wsC5Id;
                }
                else
                {
                    text2 = text2 + ",NULL";
                }
                text1 = text1 + ",K_IND";
                if (this.wsK_Ind != 0)
                {
                    text2 = text2 + "," + this.wsK_Ind;
                }
                else
                {
                    text2 = text2 + ",NULL";
                }
                text1 = text1 + ",H2_NM";
                if (this.wsCheckin != "")
                {
                    text2 = text2 + ",LEFT('" + this.wsCheckin.Replace("\n", "\r\n") + "',300)";
                }
                else
                {
                    text2 = text2 + ",NULL";
                }
                text1 = text1 + ",REM2,PS_NAR";
                if (this.wsRemr3.Trim() != "")
                {
                    text2 = text2 + ",LEFT('" + this.wsRemr3.Replace("\n", "\r\n") + "',240)";
                }
                else if (this.wsFoIns.Trim() != "")
                {
                    text2 = text2 + ",LEFT('" + this.wsFoIns.Replace("\n", "\r\n") + "',240)";
                }
                else
                {
                    text2 = text2 + ",NULL";
                }
                if (this.wsVstSts.Trim() != "")
                {
                    text2 = text2 + ",'" + this.wsVstSts.Replace("\n", "\r\n") + "'";
                }
                else if (this.wsPsNar != "")
                {
                    text2 = text2 + ",'" + this.wsPsNar + "'";
                }
                else
                {
                    text2 = text2 + ",NULL";
                }
                if (this.wsGr_Ldr == 1)
                {
                    text1 = text1 + ",C4_ID";
                    text2 = text2 + ",1";
                }
                if (this.wsVisitPurpose != "")
                {
                    text1 = text1 + ",H1_ID";
                    text2 = text2 + ",'" + this.wsVisitPurpose + "'";
                }
                if (this.wsGTax != "")
                {
                    text1 = text1 + ",DYN1";
                    text2 = text2 + ",'" + this.wsGTax + "'";
                }
                if (this.wsPBillNo != "")
                {
                    text1 = text1 + ",DYN1_ID";
                    text2 = text2 + ",'" + this.wsPBillNo + "'";
                }
                if (this.wsUPLN != "")
                {
                    text1 = text1 + ",UPLN";
                    text2 = text2 + ",'" + this.wsUPLN + "'";
                }
                if (this.wsAt1Dt != "")
                {
                    text1 = text1 + ",AT1_DT";
                    text2 = text2 + ",'" + wsInit.csDate.wFormatDate(this.wsAt1Dt, wsInit.csDate.wDateFormat.Jump, true) + "'";
                }
                else
                {
                    text1 = text1 + ",AT1_DT";
                    text2 = text2 + ",NULL";
                }
                if (this.wsED != "")
                {
                    text1 = text1 + ",E_D";
                    text2 = text2 + ",'" + wsInit.csDate.wFormatDate(this.wsED, wsInit.csDate.wDateFormat.Jump, true) + "'";
                }
                else
                {
                    text1 = text1 + ",E_D";
                    text2 = text2 + ",NULL";
                }
                if (this.wsRTCLS.Trim() != "")
                {
                    text1 = text1 + ",RATE_CLASS_TYPE";
                    text2 = text2 + ",'" + this.wsRTCLS + "'";
                }
                else
                {
                    text1 = text1 + ",RATE_CLASS_TYPE";
                    text2 = text2 + ",NULL";
                }
                if ((this.crChmgrResId != null && this.crChmgrResId != ""))
                {
                    text1 = text1 + ",O_NM_LINE";
                    text2 = text2 + ",'" + this.crChmgrResId + "'";
                }
                try
                {
                    str9 = "Insert into Fo_Reserve (" + text1 + ") values(" + text2 + ")";
                    cmdTran.CommandText = str9;
                    cmdTran.ExecuteNonQuery();
                }
                catch (Exception exception5)
                {
                    try
                    {
                        string strLogSql = str9;
                        if (this.wsCcno.Trim() != "")
                        {
                            strLogSql = strLogSql.Replace(this.wsCcno.Trim(), "****");
                        }
                        new ClsDataBaseLog().fnCreateLogtoDB(strLogSql, this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                        new ClsDataBaseLog().fnCreateLogtoDB(exception5.Message.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                    }
                    catch (Exception)
                    {
                    }
                    this.wsPmEno = 0L;
                    throw new Exception("Reservation error");
                }
                #endregion
            }
            #endregion
            #region Room Block Creation
            if (this.VBLKNO != 0L)
            {
                string str11 = "";
                DateTime time = wsInit.csDate.wFormatDate(this.wsDdt);
                DateTime time2 = wsInit.csDate.wFormatDate(this.wsAdt);
                TimeSpan span = time.Subtract(time2);
                int num3 = span.Days;
                if (num3 != 0)
                {
                    time = time.AddDays(-1.0);
                }
                string str12 = string.Empty;
                string str13 = string.Empty;
                if (this.strTravPmsId != "")
                {
                    if (this.wsBlkAdj == 0)
                    {
                        if (this.wsFlxiRmTy != "")
                        {
                            str11 = this.wsFlxiRmTy;
                        }
                        else
                        {
                            str11 = this.wsRmty;
                        }
                        str12 = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk  Where  Company_Id   = '" + this.crCompanyID + "' And Room_Ty_Id   = '" + str11 + "' And Trv_Agent_Id = '" + this.strTravPmsId.Trim() + "'  And Status_Ind   = 1  And Rm_Blk_No   = " + this.VBLKNO + " And ('" + wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Jump) + "'>= Fr_Dt And '" + wsInit.csDate.wFormatDate(time, wsInit.csDate.wDateFormat.Jump) + "' <=To_Dt ) And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                        cmdTran.CommandText = str12;
                        DataSet set = new DataSet();
                        SqlDataAdapter adapter2 = new SqlDataAdapter(cmdTran);
                        adapter2.Fill(set);
                        for (int i = 0; i < set.Tables[0].Rows.Count; i++)
                        {
                            str13 = set.Tables[0].Rows[i]["Blk_Type"].ToString().Trim();
                            str12 = " Select Sum(Room) as Rooms, Status_Dt, Room_Ty_Id  From Fo_Rm_Blk_Pos  Where  Company_Id     = '" + this.crCompanyID + "'  And Room_Ty_Id = '" + set.Tables[0].Rows[i]["Room_Ty_Id"].ToString().Trim() + "'  And Rm_Blk_No  = " + set.Tables[0].Rows[i]["Rm_Blk_No"].ToString().Trim() + "   And ( Status_Dt  >= '" + wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Jump) + "'  And   Status_Dt  <= '" + wsInit.csDate.wFormatDate(time, wsInit.csDate.wDateFormat.Jump) + "') ";
                            if ((this.wsReqTy == 2) && (this.wsResty == "E"))
                            {
                                str12 = str12 + " And Res_No<>" + this.wsPmrno;
                            }
                            str12 = str12 + " Group By Status_Dt, Room_Ty_Id  Order By Room_Ty_Id, Status_Dt ";
                            DataSet set2 = new DataSet();
                            cmdTran.CommandText = str12;
                            SqlDataAdapter adapter3 = new SqlDataAdapter(cmdTran);
                            adapter3.Fill(set2);
                            int num5 = 0;
                            int num6 = 0;
                            int num7 = 0;
                            int num8 = 0;
                            string str14 = "";
                            SqlDataAdapter adapter = new SqlDataAdapter();
                            DataSet set3 = new DataSet();
                            string str15 = "";
                            if ((this.wsCrcby == "IRS"))
                            {
                                str14 = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID='" + this.crCompanyID.Trim() + "'";
                                cmdTran.CommandText = str14;
                                adapter = new SqlDataAdapter(cmdTran);
                                adapter.Fill(set3);
                                if (set3.Tables[0].Rows.Count != 0)
                                {
                                    str15 = set3.Tables[0].Rows[0]["N6_IND"].ToString();
                                }
                                str14 = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + this.crCompanyID + "' AND ROOM_TY_ID='" + set.Tables[0].Rows[i]["Room_Ty_Id"].ToString().Trim() + "'";
                                cmdTran.CommandText = str14;
                                num7 = Convert.ToInt32(cmdTran.ExecuteScalar());
                                str14 = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS WHERE COMPANY_ID='" + this.crCompanyID + "' AND ROOM_TY_ID='" + set.Tables[0].Rows[i]["Room_Ty_Id"].ToString().Trim() + "' AND STATUS_DT='" + wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Jump) + "'";
                                if ((str15 == "1"))
                                {
                                    str14 = str14 + " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))";
                                }
                                else
                                {
                                    str14 = str14 + " AND STATUS_IND IN ('A','M','B','R')";
                                }
                                if ((this.wsReqTy == 2) && (this.wsResty == "E"))
                                {
                                    str14 = str14 + " And Room_Reserve_No<>" + this.wsPmrno;
                                }
                                str14 = str14 + " AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL) GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                                cmdTran.CommandText = str14;
                                num8 = Convert.ToInt32(cmdTran.ExecuteScalar());
                                for (int j = 0; j < set2.Tables[0].Rows.Count; j++)
                                {
                                    if (set2.Tables[0].Rows[j]["Rooms"].ToString() != "")
                                    {
                                        num5 = Convert.ToInt32(set2.Tables[0].Rows[j]["Rooms"].ToString());
                                        num6 = num7 - num8;
                                        if (((num6 <= 0) && (vUsrBlkPrv == 0)))
                                        {
                                            throw new Exception("Block Rooms not available");
                                        }
                                    }
                                }
                            }
                        }
                        cmdTran.CommandText = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + this.crCompanyID + "'  AND ROOM_RESERVE_NO  = " + this.wsPmrno + " And REG_BLOCK_NO =  " + this.VBLKNO + "  And Trn_Ind         = 6 ";
                        cmdTran.ExecuteNonQuery();
                        if (str13 == "1")
                        {
                            cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + this.crCompanyID + "'  AND  TRN_TYPE   = 2  AND  RM_BLK_NO  = " + this.VBLKNO + "  AND  RES_NO     = " + this.wsPmrno;
                            cmdTran.ExecuteNonQuery();
                            if (!this.fnFORoomPosCreateAgnstBlkNew(this.crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), str11.Trim(), this.wsPmrno.ToString(), this.VBLKNO, "6", this.wsAtm.ToString().Trim(), this.wsDtm.ToString().Trim(), Convert.ToString(this.wsStat), cmdTran))
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }
                            int num2 = 2;
                            if (!this.fnRoomBlockPosCreate(this.crCompanyID.Trim(), wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), str11.Trim(), this.wsPmrno.ToString(), this.VBLKNO, num2.ToString(), Convert.ToString(this.wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if (str13 == "2")
                        {
                            cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + this.crCompanyID + "'  AND  TRN_TYPE IN(2,3,4)  AND  RM_BLK_NO  = " + this.VBLKNO + "  AND  RES_NO     = " + this.wsPmrno;
                            cmdTran.ExecuteNonQuery();
                            if (!this.fnFORoomPosCreateAgnstBlkNew(this.crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), str11.Trim(), this.wsPmrno.ToString(), this.VBLKNO, "6", this.wsAtm.ToString().Trim(), this.wsDtm.ToString().Trim(), Convert.ToString(this.wsStat), cmdTran))
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }
                            int num9 = 2;
                            if (this.wsFlxiRmTy != "")
                            {
                                num9 = 3;
                            }
                            if (!this.fnRoomBlockPosCreate(this.crCompanyID.Trim(), wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), str11.Trim(), this.wsPmrno.ToString(), this.VBLKNO, num9.ToString(), Convert.ToString(this.wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if ((str13 == "3") || (str13 == "4"))
                        {
                            cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + this.crCompanyID + "'  AND  TRN_TYPE IN(2,3,6) AND RM_BLK_NO  = " + this.VBLKNO + "  AND  RES_NO     = " + this.wsPmrno;
                            cmdTran.ExecuteNonQuery();
                            int num9 = 6;
                            if (this.wsFlxiRmTy != "")
                            {
                                num9 = 3;
                            }
                            if (!this.fnRoomBlockPosCreate(this.crCompanyID.Trim(), wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), str11.Trim(), this.wsPmrno.ToString(), this.VBLKNO, num9.ToString(), Convert.ToString(this.wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                    }
                    else
                    {
                        DataTable _table = this.fnChkBlkPos(this.crCompanyID, this.wsReqTy, this.strTravPmsId, this.VBLKNO, this.wsRmty, this.wsAdt, this.wsDdt, this.wsFlxiRmTy, this.vUsrBlkPrv, Convert.ToInt32(this.wsRms), this.wsOvrBlkBk, cmdTran);
                        for (int k = 0; k < 2; k++)
                        {
                            if (k == 1)
                            {
                                str13 = "3";
                                str11 = this.wsFlxiRmTy;
                            }
                            else
                            {
                                str13 = "2";
                                str11 = this.wsRmty;
                            }
                            cmdTran.CommandText = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + this.crCompanyID + "'  AND ROOM_RESERVE_NO  = " + this.wsPmrno + " And REG_BLOCK_NO =  " + this.VBLKNO + "  And Trn_Ind         = 6 ";
                            if (k == 0) cmdTran.ExecuteNonQuery();
                            if (str13 == "1")
                            {
                                cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + this.crCompanyID + "'  AND  TRN_TYPE   = 2  AND  RM_BLK_NO  = " + this.VBLKNO + "  AND  RES_NO     = " + this.wsPmrno;
                                cmdTran.ExecuteNonQuery();
                                if (!this.fnFORoomPosCreateAgnstBlkNew(this.crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), str11.Trim(), this.wsPmrno.ToString(), this.VBLKNO, "6", this.wsAtm.ToString().Trim(), this.wsDtm.ToString().Trim(), Convert.ToString(this.wsStat), cmdTran))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }
                                int num9 = 2;
                                if (!this.fnRoomBlockPosCreate(this.crCompanyID.Trim(), wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), str11.Trim(), this.wsPmrno.ToString(), this.VBLKNO, num9.ToString(), Convert.ToString(this.wsStat), _table, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (str13 == "2")
                            {
                                cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + this.crCompanyID + "'  AND  TRN_TYPE IN(2,3,4)  AND  RM_BLK_NO  = " + this.VBLKNO + "  AND  RES_NO     = " + this.wsPmrno;
                                cmdTran.ExecuteNonQuery();
                                if (!this.fnFORoomPosCreateAgnstBlkNew(this.crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), str11.Trim(), this.wsPmrno.ToString(), this.VBLKNO, "6", this.wsAtm.ToString().Trim(), this.wsDtm.ToString().Trim(), Convert.ToString(this.wsStat), cmdTran))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }
                                int num9 = 2;
                                if ((k == 1))
                                {
                                    num9 = 3;
                                }
                                if (!this.fnRoomBlockPosCreate(this.crCompanyID.Trim(), wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), str11.Trim(), this.wsPmrno.ToString(), this.VBLKNO, num9.ToString(), Convert.ToString(this.wsStat), _table, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if ((str13 == "3") || (str13 == "4"))
                            {
                                cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + this.crCompanyID + "'  AND  TRN_TYPE   = 6  AND  RM_BLK_NO  = " + this.VBLKNO + "  AND  RES_NO     = " + this.wsPmrno;
                                cmdTran.ExecuteNonQuery();
                                int num9 = 6;
                                if (this.wsFlxiRmTy != "")
                                {
                                    num9 = 3;
                                }
                                if (!this.fnRoomBlockPosCreate(this.crCompanyID.Trim(), wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), str11.Trim(), this.wsPmrno.ToString(), this.VBLKNO, num9.ToString(), Convert.ToString(this.wsStat), _table, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            cmdTran.CommandText = " Delete From Fo_Reserve_C Where Company_ID  = '" + this.crCompanyID.Trim() + "'And R_No = " + this.wsPmrno;
            cmdTran.ExecuteNonQuery();
            cmdTran.CommandText = "insert into Fo_Reserve_C (Company_Id,R_No,E_C2,E_C3,E_C2_F,E_C3_F,P_C2,P_C3,P_C2_F,P_C3_F) values ('" + this.crCompanyID.ToString() + "','" + this.wsPmrno + "','" + this.wsEcam2 + "','" + this.wsEcam3 + "','" + this.wsEcam2_f + "','" + this.wsEcam3_f + "','" + this.wsPcam2 + "','" + this.wsPcam3 + "','" + this.wsPcam2_f + "','" + this.wsPcam3_f + "')";
            cmdTran.ExecuteNonQuery();
            int basecntr = 0;
            string str16 = "";
            string wUpTime = "";
            #region Tariff Log Update
            if (_dtTrfLog.Rows.Count > 0)
            {
                for (int l = 0; l <= _dtTrfLog.Rows.Count - 1; l++)
                {
                    DateTime time3 = Convert.ToDateTime(_dtTrfLog.Rows[l]["ArriveDt"]);
                    this.wsTDate = time3.ToString("yyyy-MM-dd");
                    this.wsTRtty = this.crRateCode;
                    if (_dtTrfLog.Rows[l]["TarifAmt"].ToString().Trim() != "")
                    {
                        this.wsCTTa1 = Convert.ToDouble(_dtTrfLog.Rows[l]["TarifAmt"].ToString().Trim());
                    }
                    if (this.wsCTTa1 > 0.0)
                    {
                        this.wsCTTa1 = Math.Round(this.wsCTTa1, 2);
                    }
                    this.wsCTTa2 = this.wsCTTa1;
                    this.wsCTTa3 = this.wsCTTa1;
                    this.wsCTTa4 = this.wsCTTa1;
                    this.wsCTEcAmt1 = -1.0;
                    this.wsCTEcAmt2 = -1.0;
                    this.wsCTEcAmt3 = -1.0;
                    this.wsCTRtTyn = this.crRateCode;
                    this.wsTrfDPER = -1.0;
                    this.wsTrfDAMT = -1.0;
                    this.wsETEaAmt = -1.0;
                    this.wsETEcAmt1 = -1.0;
                    this.wsETEcAmt2 = -1.0;
                    this.wsETEcAmt3 = -1.0;
                    this.wsRS_IND = 0;
                    this.wsTERmTy = this.crRoomType;
                    string cmdStr = string.Empty;
                    if (this.wsReqTy == 2)
                    {
                        if (l == 0)
                        {
                            cmdStr = "INSERT INTO AAFO0M0731(COMPANY_ID,RS_TY,R_NO,S_N,T_DT,AMN_BY,AMN_DT,R_RS,R_TY,RM_TY,T_PX,C_ID, A_DT,D_DT,U_DT,U_BY,C_BY,C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I, A_P,C1_P,C2_P,C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND) SELECT '" + this.crCompanyID + "' ,'R'," + this.wsPmrno + " ,(SELECT CASE WHEN MAX(CONVERT(NUMERIC,S_N))+1 IS NULL THEN '1'  ELSE MAX(CONVERT(NUMERIC,S_N))+1 END  FROM AAFO0M0731 WHERE COMPANY_ID='" + this.crCompanyID + "' AND  R_NO=" + this.wsPmrno + ") AS S_N,T_DT,'" + this.CRSUserID + "'," + strUpdateTime + ",NULL,R_TY,RM_TY,T_PX,C_ID,A_DT, D_DT,U_DT,U_BY,C_BY, C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I,A_P,C1_P,C2_P, C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND from AAFO0M0018 where  COMPANY_ID='" + this.crCompanyID + "' AND R_NO=" + this.wsPmrno;
                            cmdTran.CommandText = cmdStr;
                            cmdTran.ExecuteNonQuery();
                            cmdStr = "";
                            cmdStr = "Delete from AAFO0M0018 where COMPANY_ID='" + this.crCompanyID + "' and R_NO=" + this.wsPmrno;
                            cmdTran.CommandText = cmdStr;
                            cmdTran.ExecuteNonQuery();
                        }
                    }
                    cmdTran.CommandText = "SELECT " + strUpdateTime;
                    wUpTime = Convert.ToString(cmdTran.ExecuteScalar());
                    basecntr += 1;
                    Hashtable hashtable2 = new Hashtable();
                    hashtable2.Add("COMPANY_ID", this.crCompanyID);
                    hashtable2.Add("#R_NO", this.wsPmrno);
                    hashtable2.Add("T_DT", this.wsTDate);
                    hashtable2.Add("R_TY", this.wsTRtty);
                    hashtable2.Add("RM_TY", this.wsRmty);
                    hashtable2.Add("#T_PX", num);
                    hashtable2.Add("C_ID", this.wsCurid);
                    hashtable2.Add("A_DT", wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Jump));
                    hashtable2.Add("D_DT", wsInit.csDate.wFormatDate(this.wsDdt, wsInit.csDate.wDateFormat.Jump));
                    hashtable2.Add("U_DT", wUpTime);
                    hashtable2.Add("U_BY", this.CRSUserID);
                    hashtable2.Add("C_BY", this.CRSUserID);
                    hashtable2.Add("C_DT", wUpTime);
                    hashtable2.Add("#T_TR", this.wsCTTa1);
                    hashtable2.Add("#T_TR2", this.wsCTTa2);
                    hashtable2.Add("#T_TR3", this.wsCTTa3);
                    hashtable2.Add("#T_TR4", this.wsCTTa4);
                    if (this.wsCTEcAmt1 > 0.0)
                    {
                        hashtable2.Add("#T_C1", this.wsCTEcAmt1);
                    }
                    if (this.wsCTEcAmt2 > 0.0)
                    {
                        hashtable2.Add("#T_C2", this.wsCTEcAmt2);
                    }
                    if (this.wsCTEcAmt3 > 0.0)
                    {
                        hashtable2.Add("#T_C3", this.wsCTEcAmt3);
                    }
                    hashtable2.Add("#T_EA", this.wsCTEaAmt);
                    hashtable2.Add("RT_T", this.wsCTRtTyn);
                    if (this.wsTrfDPER > 0.0)
                    {
                        hashtable2.Add("#D_P", this.wsTrfDPER);
                    }
                    if (this.wsTrfDAMT > 0.0)
                    {
                        hashtable2.Add("#D_A", this.wsTrfDAMT);
                    }
                    hashtable2.Add("D_R", this.wsTrfDRES);
                    hashtable2.Add("D_TY", this.wsTrfDTY);
                    hashtable2.Add("CMP_ID", this.wsETECmpId);
                    hashtable2.Add("TRV_ID", this.wsETETrvId);
                    if (this.wsETEaAmt > 0.0)
                    {
                        hashtable2.Add("#ADL", this.wsETEaAmt);
                    }
                    if (this.wsETEcAmt1 > 0.0)
                    {
                        hashtable2.Add("#CHD1", this.wsETEcAmt1);
                    }
                    if (this.wsETEcAmt2 > 0.0)
                    {
                        hashtable2.Add("#CHD2", this.wsETEcAmt2);
                    }
                    if (this.wsETEcAmt3 > 0.0)
                    {
                        hashtable2.Add("#CHD3", this.wsETEcAmt3);
                    }
                    if (this.wsRS_IND > 0)
                    {
                        hashtable2.Add("#RS_IND", this.wsRS_IND);
                    }
                    str16 = clsCommonData.Insert_DataBulk("AAFO0M0018", hashtable2, str16);
                    if ((basecntr == 100) || (((_dtTrfLog.Rows.Count - 1) == l)))
                    {
                        string cmdBulk = "";
                        cmdBulk = str16 + ";";
                        if (cmdBulk != "")
                        {
                            cmdTran.CommandText = cmdBulk;
                            cmdTran.ExecuteNonQuery();
                        }
                        basecntr = 0;
                        str16 = "";
                    }
                }
            }
            #endregion
            if (this.wsDisFood == 1)
            {
                cmdTran.CommandText = "DELETE FROM AAFO0M0121 WHERE COMPANY_ID='" + this.crCompanyID.Trim() + "' and R_NO=" + this.wsPmrno;
                cmdTran.ExecuteNonQuery();
            }
            #region Reservation Meal Plan
            if (this.wsDisFood == 1)
            {
                String sDtParam = "";
                string _strDateFromat = crArrival.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                string[] dtParams = _strDateFromat.Split('/');
                if (dtParams[2].Length > 2) dtParams[2] = dtParams[2].Substring(2, 2);
                if (dtParams[0].Length == 1) dtParams[0] = "0" + dtParams[0];
                if (dtParams[1].Length == 1) dtParams[1] = "0" + dtParams[1];
                if (IsTrfYrAppl && IsDBool)
                {
                    sDtParam = "" + dtParams[2] + "" + dtParams[1] + "" + dtParams[0] + "";
                }
                else if (IsTrfYrAppl && IsDBool == false)
                {
                    sDtParam = "" + dtParams[2] + "" + dtParams[0] + "" + dtParams[1] + "";
                }
                else if (IsTrfYrAppl == false && IsDBool)
                {
                    sDtParam = "" + dtParams[1] + "" + dtParams[0] + "";
                }
                else
                {
                    sDtParam = "" + dtParams[0] + "" + dtParams[1] + "";
                }
                string strMealPlanVal = "";
                strMealPlanVal = " SELECT PK_ID FROM FO_ROOM_TYPE_TARIFF " +
                    " WHERE COMPANY_ID='" + crCompanyID + "' " +
                    " AND CURRENCY_ID ='" + crCurrency.Trim() + "' " +
                    " AND ROOM_TY_ID ='" + crRoomType.Trim() + "' ";
                if (crRateCode != null)
                    strMealPlanVal += " AND RATE_TY_ID ='" + crRateCode.Trim() + "'";
                strMealPlanVal += " AND '" + sDtParam + "' >= FROM_DT " +
                    " AND '" + sDtParam + "' <= TO_DT ";
                cmdTran.CommandText = strMealPlanVal;
                String sPkList = Convert.ToString(cmdTran.ExecuteScalar());
                int iCnt = 1;
                if (sPkList != "")
                {
                    string strSpId = "";
                    string[] strSplitPkId = sPkList.Split(',');

                    DataTable dtGetData = new DataTable();
                    crSql = " SELECT '1' AS TYPE, P_ID AS ID1, NULL AS ID2,NULL AS ID3,  " +
                        " C_UR,IT_ID,IT_NM AS NAME,ISNULL(B_IND,0) AS B_IND,RTRIM(CH_TY)AS CH_TY,  " +
                        " CONVERT(DECIMAL(9,2),RT_A) AS RT_A , " +
                        " CONVERT(DECIMAL(9,2),RT_RM) AS RT_RM , " +
                        " CONVERT(DECIMAL(9,2),RT_C1) AS RT_C1 ,  " +
                        " CONVERT(DECIMAL(9,2),RT_C2) AS RT_C2 , " +
                        " CONVERT(DECIMAL(9,2),RT_C3) AS RT_C3, " +
                        " SQ_NO AS SEQ_NO,ISNULL(C_IND,0) AS C_IND " +
                        " FROM AAFO0M0120 " +
                        " WHERE COMPANY_ID='" + crCompanyID + "' " +
                        " UNION ALL " +
                        " SELECT '2' AS TYPE,  NULL AS ID1, A.OUTLET_ID AS ID2,A.REVENUE_ID AS ID3, NULL, NULL, " +
                        " REVENUE_NM  AS NAME, ISNULL(NULL,0)AS B_IND, NULL, NULL,  NULL,NULL, NULL,NULL, A.SEQ_NO,0 AS C_IND  " +
                        " FROM FC_OUTLET_REVENUE A,FC_REVENUE B,FC_OUTLET C  " +
                        "  WHERE A.COMPANY_ID ='" + crCompanyID + "'" +
                        "  AND   A.COMPANY_ID=B.COMPANY_ID " +
                        "  AND  A.REVENUE_ID= B.REVENUE_ID " +
                        "  AND  A.COMPANY_ID=C.COMPANY_ID " +
                        "  AND  A.OUTLET_ID= C.OUTLET_ID " +
                        "  AND   A.OUTLET_ID <> 'AL' " +
                        "  ORDER BY TYPE, SEQ_NO ";
                    dtGetData = new DataTable();
                    cmdTran.CommandText = crSql;
                    SqlDataReader dr = cmdTran.ExecuteReader();
                    dtGetData.Load(dr);

                    int wSeqNo = 1;
                    short wBInd = 0;
                    short wCInd = 0;
                    string wType = "";
                    string wPlnId = "";
                    string wID2 = "";
                    string wID3 = "";
                    string wCRCYcode = "";
                    string wPlnDesc = "";
                    string wItmId = "";

                    double wPln_Amt = 0;
                    double wPln_RM = 0;
                    double wPln_EA = 0;
                    double wPln_C1 = 0;
                    double wPln_C2 = 0;
                    double wPln_C3 = 0;

                    int crCntResult = 0;
                    for (int i = 0; i < strSplitPkId.Length; i++)
                    {
                        foreach (DataRow drGetData in dtGetData.Rows)
                        {
                            if (strSplitPkId[i].Trim() != "")
                            {
                                strSpId = drGetData["TYPE"].ToString().Trim();

                                if (strSplitPkId[i] == drGetData["ID1"].ToString().Trim())
                                {
                                    string strFinalVal = "0";

                                    if (strSpId == "1")
                                    {
                                        wType = "P";
                                        wPlnId = drGetData["ID1"].ToString().Trim();
                                        if (drGetData["IT_ID"].ToString().Trim() != "")
                                            wItmId = drGetData["IT_ID"].ToString().Trim();
                                        wID3 = "";
                                        wID2 = "";
                                    }
                                    else
                                    {
                                        wType = "R";
                                        wPlnId = "";
                                        wItmId = "";
                                        wID3 = drGetData["ID3"].ToString().Trim();
                                        wID2 = drGetData["ID2"].ToString().Trim();
                                    }

                                    wPlnDesc = drGetData["NAME"].ToString().Trim();

                                    if (drGetData["C_UR"].ToString().Trim() != "")
                                        wCRCYcode = drGetData["C_UR"].ToString().Trim();

                                    string wCHTY = "";
                                    if (drGetData["CH_TY"] != null)
                                        wCHTY = drGetData["CH_TY"].ToString().Trim();

                                    if (drGetData["RT_RM"] != null)
                                        strFinalVal = drGetData["RT_RM"].ToString().Trim();
                                    if (strFinalVal == "")
                                        strFinalVal = "0";
                                    wPln_Amt = Convert.ToDouble(strFinalVal);

                                    if (drGetData["RT_A"] != null)
                                        strFinalVal = drGetData["RT_A"].ToString().Trim();
                                    if (strFinalVal == "")
                                        strFinalVal = "0";
                                    wPln_EA = Convert.ToDouble(strFinalVal);

                                    if (drGetData["RT_C1"] != null)
                                        strFinalVal = drGetData["RT_C1"].ToString().Trim();
                                    if (strFinalVal == "")
                                        strFinalVal = "0";
                                    wPln_C1 = Convert.ToDouble(strFinalVal);

                                    if (drGetData["RT_C2"] != null)
                                        strFinalVal = drGetData["RT_C2"].ToString().Trim();
                                    if (strFinalVal == "")
                                        strFinalVal = "0";
                                    wPln_C2 = Convert.ToDouble(strFinalVal);

                                    if (drGetData["RT_C3"] != null)
                                        strFinalVal = drGetData["RT_C3"].ToString().Trim();
                                    if (strFinalVal == "")
                                        strFinalVal = "0";
                                    wPln_C3 = Convert.ToDouble(strFinalVal);

                                    if (drGetData["B_IND"] != null)
                                        wBInd = Convert.ToInt16(drGetData["B_IND"].ToString().Trim());
                                    wCInd = Convert.ToInt16(drGetData["C_IND"].ToString().Trim());

                                    crSql = " INSERT INTO AAFO0M0121 (COMPANY_ID,R_NO,S_NO,P_ID,SR_NO,S_DT, " +
                                    " E_DT,R_IND,P_IND,C_UR,Q_TY,IT_ID,IT_NM ,RT_A ,RT_C1 ,RT_C2 ,RT_C3 , " +
                                    " RT_RM,CH_TY,B_IND,C_IND,H_IND,RV_ID,RV_OT,U_BY,U_DT) " +
                                    "VALUES('" + crCompanyID + "'," + wsPmrno + ", " + iCnt + ",";
                                    if (wPlnId != "")
                                        crSql += "'" + wPlnId + "' ,";
                                    else
                                        crSql += "NULL,";
                                    crSql += iCnt + ", '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crArrival), true) +
                                    "',  '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crDeparture), true) +
                                    "',  1,NULL,'" + wCRCYcode +
                                    "',1,'" + wItmId + "','" + wPlnDesc.Replace("'", "''") +
                                    "'," + wPln_EA + ", " + wPln_C1 + ", " + wPln_C2 + "," + wPln_C3 + "," +
                                    "" + wPln_Amt + ",'" + wCHTY + "', " + wBInd + "," + wCInd + ",'" +
                                    "" + wType + "',";
                                    if (wID3 != "")
                                        crSql += "'" + wID3 + "' ,";
                                    else
                                        crSql += "NULL,";
                                    if (wID2 != "")
                                        crSql += "'" + wID2 + "',";
                                    else
                                        crSql += "NULL,";
                                    crSql += "'" + crUser + "'," + strUpdateTime + ")";
                                    cmdTran.CommandText = crSql;
                                    crCntResult = cmdTran.ExecuteNonQuery();
                                    crSql = "";
                                    iCnt = iCnt + 1;
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Pos Profile Update

            if (!this.fnRoomPosDelete(this.crCompanyID.Trim(), "A", this.wsPmrno.ToString(), "1", "", cmdTran))
            {
                throw new Exception("fnRoomPosDelete");
            }
            if (this.wsStat == 1)
            {
                if (!this.fnRoomPosCreate(this.crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), this.wsRmty.Trim(), this.wsPmrno.ToString(), 0, "1", this.wsAtm.Trim(), this.wsDtm.Trim(), "", "", cmdTran))
                {
                    throw new Exception("fnRoomPosCreate");
                }
            }
            else if (this.wsStat == 2)
            {
                if (!this.fnRoomPosCreate(this.crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), this.wsRmty.Trim(), this.wsPmrno.ToString(), 0, "1", this.wsAtm.Trim(), this.wsDtm.Trim(), "", "1", cmdTran))
                {
                    throw new Exception("fnRoomPosCreate");
                }
            }
            else if (this.wsStat == 3 && !this.fnRoomPosCreate(this.crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), this.wsRmty.Trim(), this.wsPmrno.ToString(), 0, "1", this.wsAtm.Trim(), this.wsDtm.Trim(), "", "2", cmdTran))
            {
                throw new Exception("fnRoomPosCreate");
            }
            #endregion

            #region Reservation Change Log

            cmdTran.CommandText = " Delete From Fo_Reserve_Det Where Company_ID = '" + this.crCompanyID + "' And Reserve_No = " + this.wsPmrno;
            cmdTran.ExecuteNonQuery();
            #endregion
            return true;
        }
    }
}
