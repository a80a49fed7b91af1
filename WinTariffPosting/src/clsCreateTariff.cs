/*
 * Holds the connection settings, database handles and amount totals for posting a room tariff, and
 * offers one entry point, fnCreateTariff, which hands its arguments to CreateTariff. The caller
 * must first set DB_TYPE and the matching connection and command, because the method only forwards
 * those stored handles and never opens or creates any itself. Every value is kept in a private
 * field behind a plain get/set property, so the same instance carries state from setup to the
 * call.
 */
using System;
using System.Data.SqlClient;
using System.Data.OracleClient;
using wsInit;

namespace WinTariffPosting
{
    public partial class clsCreateTariff
    {
        private string constr;

        public string CONSTR
        {
            get { return constr; }
            set { constr = value; }
        }

        private string userid;

        public string USERID
        {
            get { return userid; }
            set { userid = value; }
        }

        private string Company_Id;

        public string COMPANY_ID
        {
            get { return Company_Id; }
            set { Company_Id = value; }
        }

        private string Db_Type;

        public string DB_TYPE
        {
            get { return Db_Type; }
            set { Db_Type = value; }
        }

        private string Base_Currency_Id;

        public string BASE_CURRENCY_ID
        {
            get { return Base_Currency_Id; }
            set { Base_Currency_Id = value; }
        }

        private Int32 Y3_Ind;

        public Int32 Y3_IND
        {
            get { return Y3_Ind; }
            set { Y3_Ind = value; }
        }

        private string ErrMsg;

        public string ERRMSG
        {
            get { return ErrMsg; }
            set { ErrMsg = value; }
        }

        /// <summary>
        /// Forwarded by fnCreateTariff only when DB_TYPE is "1"; in that case the Oracle handles
        /// are passed as null.
        /// </summary>
        private SqlConnection objSqlCon;

        public SqlConnection OBJSQLCON
        {
            get { return objSqlCon; }
            set { objSqlCon = value; }
        }

        private SqlCommand objSqlCmd;

        public SqlCommand OBJSQLCMD
        {
            get { return objSqlCmd; }
            set { objSqlCmd = value; }
        }

        /// <summary>
        /// Forwarded by fnCreateTariff whenever DB_TYPE is anything other than "1", including null
        /// or empty.
        /// </summary>
        private OracleConnection objOrlCon;

        public OracleConnection OBJORLCON
        {
            get { return objOrlCon; }
            set { objOrlCon = value; }
        }

        private OracleCommand objOrlCmd;

        public OracleCommand OBJORLCMD
        {
            get { return objOrlCmd; }
            set { objOrlCmd = value; }
        }

        /// <summary>
        /// The amount properties are doubles, so sums of money held here can carry binary rounding
        /// error.
        /// </summary>
        private double revenueAmt;

        public double RevenueAmt
        {
            get { return revenueAmt; }
            set { revenueAmt = value; }
        }

        private double pkgAmt;

        public double PackageAmt
        {
            get { return pkgAmt; }
            set { pkgAmt = value; }
        }

        private double extRevAmt;

        public double ExtraRevAmt
        {
            get { return extRevAmt; }
            set { extRevAmt = value; }
        }

        private double revenue1Amt;

        public double Revenue1Amt
        {
            get { return revenue1Amt; }
            set { revenue1Amt = value; }
        }

        private double revenue2Amt;

        public double Revenue2Amt
        {
            get { return revenue2Amt; }
            set { revenue2Amt = value; }
        }

        private double revenue3Amt;

        public double Revenue3Amt
        {
            get { return revenue3Amt; }
            set { revenue3Amt = value; }
        }

        private double planAmt;

        public double PlanAmt
        {
            get { return planAmt; }
            set { planAmt = value; }
        }

        private double netAmt;

        public double NetAmt
        {
            get { return netAmt; }
            set { netAmt = value; }
        }

        /// <summary>
        /// Returns whatever CreateTariff returns. If CreateTariff throws, the exception is
        /// swallowed and the result is false, so a false result can mean either a failure or an
        /// error. bCheckIn defaults to 0 when it is left out.
        /// </summary>
        public bool fnCreateTariff(string C_Reg_Nos, string c_Ac_Dt, double C_TARIFF, double C_FORN_TARIFF, Int32 C_TRF_CHRG_DAYS, double C_CONV_RATE, bool bCreateForReservation, Int32 K_Ind, bool bPostTarifSingle, string sTariffChrDt, Int32 bCheckIn = 0)
        {
            bool bRetVal = false;

            try
            {
                // A string comparison that is exact and case-sensitive, so a value such as " 1"
                // falls through to the Oracle branch.
                if (Db_Type == ("1"))
                {
                    // The two Oracle slots are passed as null. The final false is fixed here
                    // rather than taken from the caller.
                    bRetVal = CreateTariff(objSqlCon, objSqlCmd, null, null, C_Reg_Nos, c_Ac_Dt, C_TARIFF, C_FORN_TARIFF, C_TRF_CHRG_DAYS, C_CONV_RATE, bCreateForReservation, K_Ind, bPostTarifSingle, sTariffChrDt, bCheckIn, false);
                }
                else
                {
                    // This mirrors the SQL Server call, but the first two arguments are null and
                    // the stored Oracle handles are passed instead.
                    bRetVal = CreateTariff(null, null, objOrlCon, objOrlCmd, C_Reg_Nos, c_Ac_Dt, C_TARIFF, C_FORN_TARIFF, C_TRF_CHRG_DAYS, C_CONV_RATE, bCreateForReservation, K_Ind, bPostTarifSingle, sTariffChrDt, bCheckIn, false);
                }
            }
            catch (Exception)
            {
            }

            return bRetVal;
        }

    }
}
