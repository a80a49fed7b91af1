/*
 * Holds one company's configuration as a flat set of properties, and offers ccLoadSettings_1 to
 * check whether that company has an active row in YYINTM0105. The caller sets wsConString and
 * wsCompanyID first. The method then opens a connection through clsDbUtil with the first and
 * filters the query by the second. Outside code can also write wsConString, wsCompanyID,
 * ccTrvBolck and ccAlwaysOvrBook; every other property has a private setter, so outside code can
 * only read it. ccLoadSettings_1 reports its outcome as a bool and turns any exception into false.
 */
using System;
using System.Data;

namespace ChannelManagerLib
{
    /// <summary>
    /// Each property has its own private backing field, so a new instance starts with every string
    /// at null, every bool at false and the byte and int values at 0 until something assigns them.
    /// ccLoadSettings_1 is the only member that does more than store and return a value.
    /// </summary>
    public class clsCrsConfig
    {
        /// <summary>
        /// The connection string is passed unchanged to clsDbUtil.wsOpenConnection. It must be set
        /// before ccLoadSettings_1 is called, because the method reads it at that moment rather
        /// than when the object is built.
        /// </summary>
        private string _wsConString ;
        public string wsConString
        {
            get { return _wsConString; }
            set { _wsConString = value; }
        }

        /// <summary>
        /// This is the company key placed in the WHERE clause of ccLoadSettings_1. A null value is
        /// replaced by an empty string before use, and each single quote is doubled before the
        /// value goes into the SQL text, so X'Y is sent as X''Y inside the literal.
        /// </summary>
        private string _wsCompanyID ;
        public string wsCompanyID
        {
            get { return _wsCompanyID; }
            set { _wsCompanyID = value; }
        }

        /// <summary>
        /// The setter is private, so only code inside this class can assign the value and outside
        /// readers see whatever the class last stored. The same holds for every property below
        /// unless its comment says otherwise.
        /// </summary>
        private string _ccBaseCurrency ;
        public string ccBaseCurrency
        {
            get
            {
                return _ccBaseCurrency;
            }
            private set
            {
                _ccBaseCurrency = value;
            }
        }

        private string _ccBaseCountry ;
        public string ccBaseCountry
        {
            get
            {
                return _ccBaseCountry;
            }
            private set
            {
                _ccBaseCountry = value;
            }
        }

        /// <summary>
        /// ccSmtpIP is held as text, and no format is checked when it is stored.
        /// </summary>
        private string _ccSmtpIP ;
        public string ccSmtpIP
        {
            get
            {
                return _ccSmtpIP;
            }
            private set
            {
                _ccSmtpIP = value;
            }
        }

        /// <summary>
        /// The port is a string, not a number, so any consumer must parse it itself and decide how
        /// to handle text that is not a valid port.
        /// </summary>
        private string _ccSmtpPort ;
        public string ccSmtpPort
        {
            get
            {
                return _ccSmtpPort;
            }
            private set
            {
                _ccSmtpPort = value;
            }
        }

        private string _ccAuthEmail ;
        public string ccAuthEmail
        {
            get
            {
                return _ccAuthEmail;
            }
            private set
            {
                _ccAuthEmail = value;
            }
        }

        private string _ccAuthPwd ;
        public string ccAuthPwd
        {
            get
            {
                return _ccAuthPwd;
            }
            private set
            {
                _ccAuthPwd = value;
            }
        }

        /// <summary>
        /// This is the first of many bool flags. A bool cannot be null, so an instance that has not
        /// been filled in reports false here and in every other bool flag below.
        /// </summary>
        private bool _ccAuthType ;
        public bool ccAuthType
        {
            get
            {
                return _ccAuthType;
            }
            private set
            {
                _ccAuthType = value;
            }
        }

        private bool _ccAuthSSL ;
        public bool ccAuthSSL
        {
            get
            {
                return _ccAuthSSL;
            }
            private set
            {
                _ccAuthSSL = value;
            }
        }

        private bool _ccLFFormat ;
        public bool ccLFFormat
        {
            get
            {
                return _ccLFFormat;
            }
            private set
            {
                _ccLFFormat = value;
            }
        }

        /// <summary>
        /// ccMailTrf through ccMailOccup form a run of bool flags. The class only stores them, and
        /// nothing in it reads one flag to decide another.
        /// </summary>
        private bool _ccMailTrf ;
        public bool ccMailTrf
        {
            get
            {
                return _ccMailTrf;
            }
            private set
            {
                _ccMailTrf = value;
            }
        }

        private bool _ccMailInst ;
        public bool ccMailInst
        {
            get
            {
                return _ccMailInst;
            }
            private set
            {
                _ccMailInst = value;
            }
        }

        private bool _ccMailReq ;
        public bool ccMailReq
        {
            get
            {
                return _ccMailReq;
            }
            private set
            {
                _ccMailReq = value;
            }
        }

        private bool _ccMailExAC ;
        public bool ccMailExAC
        {
            get
            {
                return _ccMailExAC;
            }
            private set
            {
                _ccMailExAC = value;
            }
        }

        private bool _ccMailTime ;
        public bool ccMailTime
        {
            get
            {
                return _ccMailTime;
            }
            private set
            {
                _ccMailTime = value;
            }
        }

        private bool _ccMailOccup ;
        public bool ccMailOccup
        {
            get
            {
                return _ccMailOccup;
            }
            private set
            {
                _ccMailOccup = value;
            }
        }

        /// <summary>
        /// Like the flags above, ccYrTrf and the bools that follow default to false and are changed
        /// only from inside this class.
        /// </summary>
        private bool _ccYrTrf ;
        public bool ccYrTrf
        {
            get
            {
                return _ccYrTrf;
            }
            private set
            {
                _ccYrTrf = value;
            }
        }

        private bool _ccGuestAdd ;
        public bool ccGuestAdd
        {
            get
            {
                return _ccGuestAdd;
            }
            private set
            {
                _ccGuestAdd = value;
            }
        }

        private bool _ccRoomsSng ;
        public bool ccRoomsSng
        {
            get
            {
                return _ccRoomsSng;
            }
            private set
            {
                _ccRoomsSng = value;
            }
        }

        private bool _ccGstCmpny ;
        public bool ccGstCmpny
        {
            get
            {
                return _ccGstCmpny;
            }
            private set
            {
                _ccGstCmpny = value;
            }
        }

        private bool _ccDTariff ;
        public bool ccDTariff
        {
            get
            {
                return _ccDTariff;
            }
            private set
            {
                _ccDTariff = value;
            }
        }

        /// <summary>
        /// ccProNm is a string with a private setter, and it starts as null rather than empty, so a
        /// reader should allow for null.
        /// </summary>
        private string _ccProNm ;
        public string ccProNm
        {
            get
            {
                return _ccProNm;
            }
            private set
            {
                _ccProNm = value;
            }
        }

        /// <summary>
        /// The default arrival time is stored as a string, not as a DateTime or TimeSpan, so
        /// parsing it and handling a bad format is left to whoever reads it.
        /// </summary>
        private string _ccArrTmDef ;
        public string ccArrTmDef
        {
            get
            {
                return _ccArrTmDef;
            }
            private set
            {
                _ccArrTmDef = value;
            }
        }

        /// <summary>
        /// The default departure time follows the same string form as ccArrTmDef, with the same
        /// parsing left to consumers.
        /// </summary>
        private string _ccDepTmDef ;
        public string ccDepTmDef
        {
            get
            {
                return _ccDepTmDef;
            }
            private set
            {
                _ccDepTmDef = value;
            }
        }

        /// <summary>
        /// ccIsActive defaults to false like every other bool here, so a fresh instance reads as
        /// not active until the class sets it.
        /// </summary>
        private bool _ccIsActive ;
        public bool ccIsActive
        {
            get
            {
                return _ccIsActive;
            }
            private set
            {
                _ccIsActive = value;
            }
        }

        private bool _ccInfAppl ;
        public bool ccInfAppl
        {
            get
            {
                return _ccInfAppl;
            }
            private set
            {
                _ccInfAppl = value;
            }
        }

        private bool _ccOccupTrf ;
        public bool ccOccupTrf
        {
            get
            {
                return _ccOccupTrf;
            }
            private set
            {
                _ccOccupTrf = value;
            }
        }

        private bool _ccDiscAppl ;
        public bool ccDiscAppl       
        {
            get
            {
                return _ccDiscAppl;
            }
            private set
            {
                _ccDiscAppl = value;
            }
        }

        private bool _ccVochNo ;
        public bool ccVochNo
        {
            get
            {
                return _ccVochNo;
            }
            private set
            {
                _ccVochNo = value;
            }
        }

        private bool _ccAutoComp ;
        public bool ccAutoComp
        {
            get
            {
                return _ccAutoComp;
            }
            private set
            {
                _ccAutoComp = value;
            }
        }

        private bool _ccAttachInv ;
        public bool ccAttachInv
        {
            get
            {
                return _ccAttachInv;
            }
            private set
            {
                _ccAttachInv = value;
            }
        }

        /// <summary>
        /// ccPropURL is kept as plain text with no check that it forms a valid address.
        /// </summary>
        private string _ccPropURL ;
        public string ccPropURL
        {
            get
            {
                return _ccPropURL;
            }
            private set
            {
                _ccPropURL = value;
            }
        }

        /// <summary>
        /// ccMailFrom and ccMailBcc are single strings. Nothing here splits or validates them, so a
        /// list of addresses would have to be parsed by the consumer.
        /// </summary>
        private string _ccMailFrom ;
        public string ccMailFrom
        {
            get
            {
                return _ccMailFrom;
            }
            private set
            {
                _ccMailFrom = value;
            }
        }

        /// <summary>
        /// A byte holds only 0 to 255. Assigning an int needs an explicit cast, and in an unchecked
        /// context 256 would wrap to 0 and 300 to 44, so callers that compute this value should
        /// range-check first.
        /// </summary>
        private byte _ccDefStatus ;
        public byte ccDefStatus
        {
            get
            {
                return _ccDefStatus;
            }
            private set
            {
                _ccDefStatus = value;
            }
        }

        private string _ccMailBcc ;
        public string ccMailBcc
        {
            get
            {
                return _ccMailBcc;
            }
            private set
            {
                _ccMailBcc = value;
            }
        }

        /// <summary>
        /// ccChildType is a byte with the same 0 to 255 range as ccDefStatus and the same default
        /// of 0.
        /// </summary>
        private byte _ccChildType ;
        public byte ccChildType
        {
            get
            {
                return _ccChildType;
            }
            private set
            {
                _ccChildType = value;
            }
        }

        private bool _ccRoutAppl ;
        public bool ccRoutAppl
        {
            get
            {
                return _ccRoutAppl;
            }
            private set
            {
                _ccRoutAppl = value;
            }
        }

        /// <summary>
        /// ccPrefix is a string that starts as null, so code that concatenates it should allow for
        /// null.
        /// </summary>
        private string _ccPrefix ;
        public string ccPrefix
        {
            get
            {
                return _ccPrefix;
            }
            private set
            {
                _ccPrefix = value;
            }
        }

        private bool _ccGuestPickup ;
        public bool ccGuestPickup
        {
            get
            {
                return _ccGuestPickup;
            }
            private set
            {
                _ccGuestPickup = value;
            }
        }

        /// <summary>
        /// ccAdvRevenue is a string, not a numeric type, so no arithmetic or range check applies to
        /// it here.
        /// </summary>
        private string _ccAdvRevenue ;
        public string ccAdvRevenue
        {
            get
            {
                return _ccAdvRevenue;
            }
            private set
            {
                _ccAdvRevenue = value;
            }
        }

        /// <summary>
        /// Unlike its neighbours, this setter is public, so any code holding the instance can
        /// change the flag at any time after construction.
        /// </summary>
        private bool _ccTrvBolck ;
        public bool ccTrvBolck
        {
            get
            {
                return _ccTrvBolck;
            }
            set
            {
                _ccTrvBolck = value;
            }
        }

        /// <summary>
        /// ccTrfAppl, ccPkgAppl, ccAutoAppl and ccRmExtAppl return to the usual pattern of a bool
        /// with a private setter.
        /// </summary>
        private bool _ccTrfAppl ;
        public bool ccTrfAppl
        {
            get
            {
                return _ccTrfAppl;
            }
            private set
            {
                _ccTrfAppl = value;
            }
        }

        private bool _ccPkgAppl ;
        public bool ccPkgAppl
        {
            get
            {
                return _ccPkgAppl;
            }
            private set
            {
                _ccPkgAppl = value;
            }
        }

        private bool _ccAutoAppl ;
        public bool ccAutoAppl
        {
            get
            {
                return _ccAutoAppl;
            }
            private set
            {
                _ccAutoAppl = value;
            }
        }

        private bool _ccRmExtAppl ;
        public bool ccRmExtAppl
        {
            get
            {
                return _ccRmExtAppl;
            }
            private set
            {
                _ccRmExtAppl = value;   
            }
        }

        /// <summary>
        /// ccPortalTaxAppl through ccCompanyShNmInd are more bool flags that only this class can
        /// change.
        /// </summary>
        private bool _ccPortalTaxAppl ;
        public bool ccPortalTaxAppl
        {
            get
            {
                return _ccPortalTaxAppl;
            }
            private set
            {
                _ccPortalTaxAppl = value;
            }
        }

        private bool _ccIHTrf ;
        public bool ccIHTrf
        {
            get
            {
                return _ccIHTrf;
            }
            private set
            {
                _ccIHTrf = value;
            }
        }

        private bool _ccOBFlag ;
        public bool ccOBFlag
        {
            get
            {
                return _ccOBFlag;
            }
            private set
            {
                _ccOBFlag = value;
            }
        }

        private bool _ccSTCmp ;
        public bool ccSTCmp
        {
            get
            {
                return _ccSTCmp;
            }
            private set
            {
                _ccSTCmp = value;
            }
        }

        private bool _ccSTGst ;
        public bool ccSTGst
        {
            get
            {
                return _ccSTGst;
            }
            private set
            {
                _ccSTGst = value;
            }
        }

        private bool _ccReservedRate ;
        public bool ccReservedRate
        {
            get
            {
                return _ccReservedRate;
            }
            private set
            {
                _ccReservedRate = value;
            }
        }

        private bool _ccArrDeptTmInd ;
        public bool ccArrDeptTmInd
        {
            get
            {
                return _ccArrDeptTmInd;
            }
            private set
            {
                _ccArrDeptTmInd = value;
            }
        }

        private bool _ccCompanyShNmInd ;
        public bool ccCompanyShNmInd
        {
            get
            {
                return _ccCompanyShNmInd;
            }
            private set
            {
                _ccCompanyShNmInd = value;
            }
        }

        /// <summary>
        /// The ccReq* bools run from here down to ccReqInstRepeat. Each is independent, defaults to
        /// false and has a private setter.
        /// </summary>
        private bool _ccReqInst ;
        public bool ccReqInst
        {
            get
            {
                return _ccReqInst;
            }
            private set
            {
                _ccReqInst = value;
            }
        }

        private bool _ccReqComp ;
        public bool ccReqComp
        {
            get
            {
                return _ccReqComp;
            }
            private set
            {
                _ccReqComp = value;
            }
        }

        private bool _ccReqTrv ;
        public bool ccReqTrv
        {
            get
            {
                return _ccReqTrv;
            }
            private set
            {
                _ccReqTrv = value;
            }
        }

        private bool _ccReqBkr ;
        public bool ccReqBkr
        {
            get
            {
                return _ccReqBkr;
            }
            private set
            {
                _ccReqBkr = value;
            }
        }

        /// <summary>
        /// ccReqBillInst pairs by name with ccDefBillInst further down, but the class stores the
        /// two separately and never links them.
        /// </summary>
        private bool _ccReqBillInst ;
        public bool ccReqBillInst
        {
            get
            {
                return _ccReqBillInst;
            }
            private set
            {
                _ccReqBillInst = value;
            }
        }
        
        private bool _ccReqBusSrc ;
        public bool ccReqBusSrc
        {
            get
            {
                return _ccReqBusSrc;
            }
            private set
            {
                _ccReqBusSrc = value;
            }
        }

        private bool _ccReqPayMode ;
        public bool ccReqPayMode
        {
            get
            {
                return _ccReqPayMode;
            }
            private set
            {
                _ccReqPayMode = value;
            }
        }

        private bool _ccReqSegment ;
        public bool ccReqSegment
        {
            get
            {
                return _ccReqSegment;
            }
            private set
            {
                _ccReqSegment = value;
            }
        }

        private bool _ccReqGuestType ;
        public bool ccReqGuestType
        {
            get
            {
                return _ccReqGuestType;
            }
            private set
            {
                _ccReqGuestType = value;
            }
        }
 
        private bool _ccReqGuestSts ;
        public bool ccReqGuestSts
        {
            get
            {
                return _ccReqGuestSts;
            }
            private set
            {
                _ccReqGuestSts = value;
            }
        }

        private bool _ccReqChannel ;
        public bool ccReqChannel
        {
            get
            {
                return _ccReqChannel;
            }
            private set
            {
                _ccReqChannel = value;
            }
        }

        private bool _ccReqGender ;
        public bool ccReqGender
        {
            get
            {
                return _ccReqGender;
            }
            private set
            {
                _ccReqGender = value;
            }
        }

        private bool _ccReqResMode ;
        public bool ccReqResMode
        {
            get
            {
                return _ccReqResMode;
            }
            private set
            {
                _ccReqResMode = value;
            }
        }

        /// <summary>
        /// ccReqGstEmail and ccReqGstResMobNo are stored flags only, and no email or phone check
        /// happens in this class.
        /// </summary>
        private bool _ccReqGstEmail ;
        public bool ccReqGstEmail
        {
            get
            {
                return _ccReqGstEmail;
            }
            private set
            {
                _ccReqGstEmail = value;
            }
        }

        private bool _ccReqGstResMobNo ;
        public bool ccReqGstResMobNo
        {
            get
            {
                return _ccReqGstResMobNo;
            }
            private set
            {
                _ccReqGstResMobNo = value;
            }
        }

        private bool _ccReqInstRepeat ;
        public bool ccReqInstRepeat
        {
            get
            {
                return _ccReqInstRepeat;
            }
            private set
            {
                _ccReqInstRepeat = value;
            }
        }

        /// <summary>
        /// The ccDef* strings follow the ccReq* flags. Nothing here checks a default against its
        /// matching required flag, so any rule that joins them has to live in the calling code.
        /// </summary>
        private string _ccDefBillInst ;
        public string ccDefBillInst
        {
            get
            {
                return _ccDefBillInst;
            }
            private set
            {
                _ccDefBillInst = value;
            }
        }

        private string _ccDefPayMode ;
        public string ccDefPayMode
        {
            get
            {
                return _ccDefPayMode;
            }
            private set
            {
                _ccDefPayMode = value;
            }
        }

        private string _ccDefSegment ;
        public string ccDefSegment
        {
            get
            {
                return _ccDefSegment;
            }
            private set
            {
                _ccDefSegment = value;       
            }
        }

        private string _ccDefBusSrc ;
        public string ccDefBusSrc
        {
            get
            {
                return _ccDefBusSrc;
            }
            private set
            {
                _ccDefBusSrc = value;
            }
        }

        private string _ccDefChannel ;
        public string ccDefChannel
        {
            get
            {
                return _ccDefChannel;
            }
            private set
            {
                _ccDefChannel = value;
            }
        }

        private string _ccDefGstType ;
        public string ccDefGstType
        {
            get
            {
                return _ccDefGstType;
            }
            private set
            {
                _ccDefGstType = value;
            }
        }

        private string _ccDefGstSts ;
        public string ccDefGstSts
        {
            get
            {
                return _ccDefGstSts;
            }
            private set
            {
                _ccDefGstSts = value;
            }
        }

        private string _ccDefResMode ;
        public string ccDefResMode
        {
            get
            {
                return _ccDefResMode;
            }
            private set
            {
                _ccDefResMode = value;
            }
        }

        /// <summary>
        /// The property name uses a different style from its backing field _curConvFutureDate. Code
        /// that binds by property name, such as reflection or data binding, must use
        /// CUR_CONV_FUTURE_DATE.
        /// </summary>
        private bool _curConvFutureDate ;
        public bool CUR_CONV_FUTURE_DATE
        {
            get
            {
                return _curConvFutureDate;
            }
            private set
            {
                _curConvFutureDate = value;
            }
        }

        /// <summary>
        /// This is an int, not a bool, and its setter is public, so any caller can store any int
        /// value, including negatives.
        /// </summary>
        private int _ccAlwaysOvrBook ;
        public int ccAlwaysOvrBook
        {
            get
            {
                return _ccAlwaysOvrBook;
            }
            set
            {
                _ccAlwaysOvrBook = value;
            }
        }

        /// <summary>
        /// ccCrsLocId is a string with a private setter and no format check.
        /// </summary>
        private string _ccCrsLocId ;
        public string ccCrsLocId
        {
            get
            {
                return _ccCrsLocId;
            }
            private set
            {
                _ccCrsLocId = value;
            }
        }

        /// <summary>
        /// Returns true only when the query finds at least one YYINTM0105 row whose COMPANY_ID
        /// equals wsCompanyID and whose A_IND is 1. It returns false when the result table is null,
        /// when it has zero rows and when any exception is thrown along the way.
        /// </summary>
        public bool ccLoadSettings_1(string ccPropID, string ccUsrId1)
        {
            string lcSqlQry = null;
            DataTable dtMTab = new DataTable();

            try
            {
                // Each call builds its own clsDbUtil and opens it with wsConString before
                // querying. If opening fails with an exception, control goes to the catch block
                // and the call returns false.
                clsDbUtil lcDbUtil = new clsDbUtil();
                lcDbUtil.wsOpenConnection(wsConString);

                // Each ISNULL(column,0) turns a NULL indicator into 0, so every returned column
                // holds a value. The company filter escapes quotes by doubling them and turns a
                // null wsCompanyID into an empty literal. The rows must also have A_IND equal to 1
                // to be counted.
                lcSqlQry = "SELECT ISNULL(A1_IND,0) AS A1_IND,ISNULL(B1_IND,0) AS B1_IND,ISNULL(C1_IND,0) AS C1_IND,ISNULL(D1_IND,0) AS D1_IND,ISNULL(F1_IND,0) AS F1_IND, ISNULL(G1_IND,0) AS G1_IND,ISNULL(M1_IND,0) AS M1_IND,ISNULL(N1_IND,0) AS N1_IND,ISNULL(T1_IND,0) AS T1_IND, ISNULL(U1_IND,0) AS U1_IND FROM YYINTM0105 WHERE COMPANY_ID='" + (wsCompanyID ?? "").Replace("'", "''") + "' AND A_IND=1";

                // wsGetRows executes the text and hands back a DataTable. The null check that
                // follows covers the case where it returns null instead of throwing.
                dtMTab =lcDbUtil.wsGetRows(lcSqlQry);

                // A null table means no usable result, so the method reports false without looking
                // further.
                if (dtMTab == null)
                {
                    return false;
                }
                // Zero rows also gives false, for example when the company has rows but none with
                // A_IND equal to 1. A caller cannot tell this case apart from a failed query,
                // because both return false.
                if (dtMTab.Rows.Count == 0)
                {
                    return false;
                }

                // Any row count of one or more gives true, so several matching rows for the same
                // company count the same as one.
                return true;
            }
            catch (Exception)
            {
                // Every exception, whether from opening the connection, running the query or
                // reading the table, ends here. The exception object is not kept, so nothing in
                // this method records why the call failed.
                return false;
            }
        }
    }
}
