/*
 * Holds the settings and database handles for this partial class: a connection string, user,
 * company, database type, base currency, an integer indicator and an error message, plus a SQL
 * Server and an Oracle connection and command pair. Each value sits behind a public property that
 * stores and returns its field with no checks, so callers must assign what they need before use.
 */
using System.Data.SqlClient;
using System.Data.OracleClient;

namespace WinTariffPosting
{
    public partial class clsCreatePlanPost
    {
        #region Declaration

        private string constr;
        private string userid;
        private string Company_Id;
        private string Db_Type;
        private string Base_Currency_Id;
        private int Y3_Ind;
        private string ErrMsg;

        /// <summary>
        /// Nothing here opens, closes or disposes these connections and commands, so whoever
        /// assigns them through the properties owns their lifetime.
        /// </summary>
        private SqlConnection objSqlCon;
        private SqlCommand objSqlCmd;
        private OracleConnection objOrlCon;
        private OracleCommand objOrlCmd;
        #endregion

        #region Property

        public string CONSTR
        {
            set { constr = value; }
            get { return constr; }
        }

        public string USERID
        {
            set { userid = value; }
            get { return userid; }
        }

        public string COMPANY_ID
        {
            set { Company_Id = value; }
            get { return Company_Id; }
        }

        public string DB_TYPE
        {
            set { Db_Type = value; }
            get { return Db_Type; }
        }

        public string BASE_CURRENCY_ID
        {
            set { Base_Currency_Id = value; }
            get { return Base_Currency_Id; }
        }

        public int Y3_IND
        {
            set { Y3_Ind = value; }
            get { return Y3_Ind; }
        }

        /// <summary>
        /// Any caller can write this, so it holds whatever message was assigned last.
        /// </summary>
        public string ERRMSG
        {
            set { ErrMsg = value; }
            get { return ErrMsg; }
        }

        public SqlConnection OBJSQLCON
        {
            set { objSqlCon = value; }
            get { return objSqlCon; }
        }

        public SqlCommand OBJSQLCMD
        {
            set { objSqlCmd = value; }
            get { return objSqlCmd; }
        }

        public OracleConnection OBJORLCON
        {
            set { objOrlCon = value; }
            get { return objOrlCon; }
        }

        public OracleCommand OBJORLCMD
        {
            set { objOrlCmd = value; }
            get { return objOrlCmd; }
        }

        #endregion
    }
}
