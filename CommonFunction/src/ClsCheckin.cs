/*
 * Holds a set of string values, plus two XmlElement fields, as mutable state on one object, with
 * each string exposed through an uppercase property that reads or writes its private field
 * directly. No method here validates, converts or links the values, so callers must set every
 * property they need before other code uses the object. Because the class is partial, other
 * declarations of ClsCheckin can read and change these private fields without going through the
 * properties.
 */
using System.Xml;
using System.Web.Mail;

namespace CommonFunction
{
    public partial class ClsCheckin
    {


        /// <summary>
        /// No property exposes eSingleH or eSingleV, so only code inside ClsCheckin can assign or
        /// read them, and both are null until that code sets them.
        /// </summary>
        XmlElement eSingleH;
        XmlElement eSingleV;
        /// <summary>
        /// Each string field below starts as null and backs exactly one public property of the same
        /// name in capitals.
        /// </summary>
        private string ReqId;
        private string glbalTm;
        private string m_CompId;
        private string j1_Ind;
        private string compId;
        private string vResvNo;
        private string vChkInRooms;
        private string vChkInPax;
        private string vAdult;
        private string vChild;
        private string vChild2;
        private string vChild3;
        private string RoomNo;
        private string Room_Ty_Id;
        private string Block_No;
        private string FrmDt;
        private string ToDt;
        private string vArrTm;
        private string vDepTm;
        private string GstId;
        private string UserId;
        private string Rooms;
        private string Sharer;
        private string ShrGst;
        private string ResSts;
        private string ReqFrm;
        private string SysNm;
        private string Dyn2;
        private string Dyn1;
        private string PaxSno;
        private string ReqTy;
        private string cmnConString;

        /// <summary>
        /// Like every property in this class, the setter stores the value exactly as given, with no
        /// trimming, checks or null guard, and the getter returns it unchanged.
        /// </summary>
        public string REQID
        {
            get { return ReqId; }
            set { ReqId = value; }
        }

        public string GLBALTM
        {
            get { return glbalTm; }
            set { glbalTm = value; }
        }

        /// <summary>
        /// M_COMPID and COMPID use separate fields, so setting one leaves the other as it was.
        /// </summary>
        public string M_COMPID
        {
            get { return m_CompId; }
            set { m_CompId = value; }
        }

        public string J1_IND
        {
            get { return j1_Ind; }
            set { j1_Ind = value; }
        }

        public string COMPID
        {
            get { return compId; }
            set { compId = value; }
        }

        public string VRESVNO
        {
            get { return vResvNo; }
            set { vResvNo = value; }
        }

        /// <summary>
        /// VCHKINROOMS and VCHKINPAX are kept as text, so a value such as "2" is never parsed and a
        /// non-numeric string is accepted without error.
        /// </summary>
        public string VCHKINROOMS
        {
            get { return vChkInRooms; }
            set { vChkInRooms = value; }
        }

        public string VCHKINPAX
        {
            get { return vChkInPax; }
            set { vChkInPax = value; }
        }


        /// <summary>
        /// VADULT, VCHILD, VCHILD2 and VCHILD3 are independent strings, and nothing here checks
        /// them against each other or against VCHKINPAX.
        /// </summary>
        public string VADULT
        {
            get { return vAdult; }
            set { vAdult = value; }
        }

        public string VCHILD
        {
            get { return vChild; }
            set { vChild = value; }
        }

        public string VCHILD2
        {
            get { return vChild2; }
            set { vChild2 = value; }
        }

        public string VCHILD3
        {
            get { return vChild3; }
            set { vChild3 = value; }
        }


        public string ROOMNO
        {
            get { return RoomNo; }
            set { RoomNo = value; }
        }

        public string ROOM_TY_ID
        {
            get { return Room_Ty_Id; }
            set { Room_Ty_Id = value; }
        }

        public string BLOCK_NO
        {
            get { return Block_No; }
            set { Block_No = value; }
        }

        /// <summary>
        /// FRMDT and TODT are plain strings, so no format is enforced and no check is made that one
        /// comes before the other.
        /// </summary>
        public string FRMDT
        {
            get { return FrmDt; }
            set { FrmDt = value; }
        }

        public string TODT
        {
            get { return ToDt; }
            set { ToDt = value; }
        }

        /// <summary>
        /// VARRTM and VDEPTM are likewise stored as text, with no time format applied.
        /// </summary>
        public string VARRTM
        {
            get { return vArrTm; }
            set { vArrTm = value; }
        }

        public string VDEPTM
        {
            get { return vDepTm; }
            set { vDepTm = value; }
        }

        public string GSTID
        {
            get { return GstId; }
            set { GstId = value; }
        }

        public string USERID
        {
            get { return UserId; }
            set { UserId = value; }
        }

        public string ROOMS
        {
            get { return Rooms; }
            set { Rooms = value; }
        }

        /// <summary>
        /// SHARER and SHRGST are set separately, and assigning one never changes the other.
        /// </summary>
        public string SHARER
        {
            get { return Sharer; }
            set { Sharer = value; }
        }

        public string SHRGST
        {
            get { return ShrGst; }
            set { ShrGst = value; }
        }


        public string RESSTS
        {
            get { return ResSts; }
            set { ResSts = value; }
        }

        public string REQFRM
        {
            get { return ReqFrm; }
            set { ReqFrm = value; }
        }

        public string SYSNM
        {
            get { return SysNm; }
            set { SysNm = value; }
        }

        public string DYN2
        {
            get { return Dyn2; }
            set { Dyn2 = value; }
        }

        public string DYN1
        {
            get { return Dyn1; }
            set { Dyn1 = value; }
        }

        public string PAXSNO
        {
            get { return PaxSno; }
            set { PaxSno = value; }
        }

        public string REQTY
        {
            get { return ReqTy; }
            set { ReqTy = value; }
        }

        /// <summary>
        /// The value is held as an ordinary string, and any caller with the object can read it back
        /// through this getter.
        /// </summary>
        public string CMNCONSTRING
        {
            get { return cmnConString; }
            set { cmnConString = value; }
        }
    }
}
