using System;

namespace ChannelManagerLib
{
    public partial class clsBookingSNX
    {
        /// <summary>
        /// The class is declared partial, so any other declaration of clsBookingSNX in this
        /// assembly can read and write these private fields directly, bypassing the properties
        /// below.
        /// </summary>
        private short Gend_Ind;
        private bool wsPkup;
        private bool wsDrop;
        private byte wsStat;
        private string wsResty;
        /// <summary>
        /// Each occupancy count is a byte, so each holds 0 to 255; a larger value cast into it
        /// wraps rather than failing.
        /// </summary>
        private byte wsAdl, wsCh1, wsCh2, wsCh3, wsCh4, wsInf;
        private byte wsTrcnt, wsEacnt, wsEccnt;
        private string strPmeNo;
        private Int64 SrcId;
        /// <summary>
        /// The field is a reference type and starts as null; nothing in this declaration creates
        /// the table.
        /// </summary>
        private System.Data.DataTable rDt;

        #region Reservation Properties

        /// <summary>
        /// Every property below is a plain get/set pair over its own backing field. No check,
        /// trimming or copying happens on assignment, so whatever a caller stores is what later
        /// readers see, including null.
        /// </summary>
        private Int64 qi;
        /// <summary>
        /// The field is a 64-bit integer, unlike the 32-bit crCrsNo and crPmsNo numbers, so it can
        /// carry values outside the int range.
        /// </summary>
        public Int64 wsPmEno
        {
            get { return qi; }
            set { qi = value; }
        }
        private string qj;
        public string crHotelCode
        {
            get { return qj; }
            set { qj = value; }
        }  //Property Hotel Id Of This Reservation
        private string qk;
        public string crProfType
        {
            get { return qk; }
            set { qk = value; }
        }  //Property profType Need To Send   (A<--AgtDet | S<--SrcDet | B<--BookerDet | P<--PkpDet  | D<--DrpDet )
        private string ql;
        public string crRMode
        {
            get { return ql; }
            set { ql = value; }
        } //Property Reservation Mode  [INS | MOD | CAN|  ]
        private string qm;
        public string criHResId
        {
            get { return qm; }
            set { qm = value; }
        }   //Property Inhouse Reservation Id For iPos
        private string qn;
        public string crResult
        {
            get { return qn; }
            set { qn = value; }
        }   //Property Result Of Process Reservation  [0 | 1 ]
        private string qo;
        public string crConString
        {
            get { return qo; }
            set { qo = value; }
        }  //Property Connection String To Connect Database
        private string qp;
        public string crPropertyID
        {
            get { return qp; }
            set { qp = value; }
        } //Property Short Hotel Id Of This Reservation
        private int qq;
        public int crCrsNo
        {
            get { return qq; }
            set { qq = value; }
        }    //Property Crs Id Of This Reservation
        private int qr;
        public int crCrsLineNo
        {
            get { return qr; }
            set { qr = value; }
        } //Property Crs Line No Of This Reservation
        private int qs;
        public int crPmsNo
        {
            get { return qs; }
            set { qs = value; }
        }    //Property Pms Id Of This Reservation
        private int qt;
        public int crPmsLineNo
        {
            get { return qt; }
            set { qt = value; }
        } //Property Pms Line No Of This Reservation
        private string qu;
        public string crCurrency
        {
            get { return qu; }
            set { qu = value; }
        }  //Property Currency For This Reservation
        private string qv;
        public string crUser
        {
            get { return qv; }
            set { qv = value; }
        } //Property User Id To Operate From CM Site
        private DateTime qw;
        /// <summary>
        /// The field is a DateTime value type, so it reads as DateTime.MinValue until it is
        /// assigned, never as null. A test for "no arrival given" has to compare against that
        /// default.
        /// </summary>
        public DateTime crArrival
        {
            get { return qw; }
            set { qw = value; }
        } //Property Arrival Of This Reservation
        private DateTime qx;
        /// <summary>
        /// The field defaults to DateTime.MinValue like crArrival. Nothing here keeps it after
        /// crArrival or ties it to crNights, so callers must keep the three consistent themselves.
        /// </summary>
        public DateTime crDeparture
        {
            get { return qx; }
            set { qx = value; }
        } //Property Departure Of This Reservation
        private short qy;
        /// <summary>
        /// The field is a short and defaults to 0 until set. It is stored independently of the
        /// arrival and departure dates; for example, arrival on the 10th and departure on the 13th
        /// gives 3 nights only if a caller writes 3.
        /// </summary>
        public short crNights
        {
            get { return qy; }
            set { qy = value; }
        }   //Property Nights Of This Reservation
        private short qz;
        /// <summary>
        /// The field is a short, so it tops out at 32767 rooms; it stays 0 until assigned.
        /// </summary>
        public short crRooms
        {
            get { return qz; }
            set { qz = value; }
        }   //Property No of Rooms Of This Reservation
        private byte ra;
        /// <summary>
        /// A byte, so the adult count ranges from 0 to 255 and starts at 0.
        /// </summary>
        public byte crAdults
        {
            get { return ra; }
            set { ra = value; }
        } //Property No of Adults Of This Reservation
        private byte rb;
        public byte crChild1
        {
            get { return rb; }
            set { rb = value; }
        } //Property No of Child1 Of This Reservation
        private byte rc;
        public byte crChild2
        {
            get { return rc; }
            set { rc = value; }
        } //Property No of Child2 Of This Reservation
        private byte rd;
        public byte crChild3
        {
            get { return rd; }
            set { rd = value; }
        } //Property No of Child3 Of This Reservation
        private byte re;
        public byte crInfant
        {
            get { return re; }
            set { re = value; }
        } //Property No of Infant Of This Reservation
        private string rf;
        public string crRoomType
        {
            get { return rf; }
            set { rf = value; }
        } //Property Room Type Of This Reservation
        private string rg;
        public string crRateCode
        {
            get { return rg; }
            set { rg = value; }
        } //Property Rate Code Of This Reservation
        private string rh;
        public string crRateCodeIND
        {
            get { return rh; }
            set { rh = value; }
        } //Property Rate Code Description Of This Reservation
        private string ri;
        public string crPlanCode
        {
            get { return ri; }
            set { ri = value; }
        } //Property Plan Code Of This Reservation
        private int rj;
        /// <summary>
        /// The field is a plain int, so any value can be stored, not just the 0 and 1 named in the
        /// comment; it reads 0 until set.
        /// </summary>
        public int TrvAgentInd
        {
            get { return rj; }
            set { rj = value; }
        } //Property Weather Booking is System = 0 Or Trad = 1 Of This Reservation
        private decimal rk;
        /// <summary>
        /// This single decimal amount and crTariffAmtArr are separate fields; setting one never
        /// updates the other.
        /// </summary>
        public decimal crTariffAmt
        {
            get { return rk; }
            set { rk = value; }
        } //Property Room Rate Of This Reservation
        private decimal[] rl;
        /// <summary>
        /// The getter returns the stored array itself, not a copy. Changing an element through the
        /// result changes this booking's data, and the field is null until an array is assigned.
        /// </summary>
        public decimal[] crTariffAmtArr
        {
            get { return rl; }
            set { rl = value; }
        } //Property Room Rate Of This Reservation
        private DateTime[] rm;
        /// <summary>
        /// The field is null until assigned. Nothing here keeps its length equal to crTariffAmtArr
        /// or crExpireDateArr, so code that indexes the arrays together must check the lengths
        /// first.
        /// </summary>
        public DateTime[] crEffectiveDateArr
        {
            get { return rm; }
            set { rm = value; }
        } //Property Effective Date Of This Reservation
        private DateTime[] rn;
        /// <summary>
        /// The field is null until assigned, and its length is not tied to crEffectiveDateArr by
        /// this class.
        /// </summary>
        public DateTime[] crExpireDateArr
        {
            get { return rn; }
            set { rn = value; }
        } //Property Expire Date Of This Reservation
        private decimal ro;
        /// <summary>
        /// The percentage and the amount below are independent fields; nothing here derives one
        /// from the other or stops both from being set.
        /// </summary>
        public decimal crDiscPer
        {
            get { return ro; }
            set { ro = value; }
        }  //Property Discount Percentage Of This Reservation
        private decimal rq;
        public decimal crDiscAmt
        {
            get { return rq; }
            set { rq = value; }
        } //Property Discount Amount Of This Reservation
        private string rr;
        public string crDiscRes
        {
            get { return rr; }
            set { rr = value; }
        }   //Property Discount Reason Of This Reservation
        private string rs;
        public string crDiscType
        {
            get { return rs; }
            set { rs = value; }
        }  //Property Discount Type Of This Reservation
        private string rt;
        public string crSegment
        {
            get { return rt; }
            set { rt = value; }
        } //Property Segment Of This Reservation
        private string ru;
        public string crBusSource
        {
            get { return ru; }
            set { ru = value; }
        } //Property Business Source Code Of This Reservation
        private string rv;
        public string crChannel
        {
            get { return rv; }
            set { rv = value; }
        } //Property Market Code Of This Reservation
        private string rx;
        public string crGstType
        {
            get { return rx; }
            set { rx = value; }
        } //Property Guest Type Of This Reservation
        private string ry;
        public string crGstStatus
        {
            get { return ry; }
            set { ry = value; }
        } //Property Guest Status Of This Reservation
        private string rz;
        public string crBillInst
        {
            get { return rz; }
            set { rz = value; }
        } //Property Bill Instruction Of This Reservation
        private string sa;
        public string crPayMode
        {
            get { return sa; }
            set { sa = value; }
        } //Property Pay-Mode Of This Reservation
        private string sb;
        public string crResMode
        {
            get { return sb; }
            set { sb = value; }
        } //Property Reservation Mode Of This Reservation
        private string sc;
        public string crSalePers
        {
            get { return sc; }
            set { sc = value; }
        } //Property Sales Person Of This Reservation
        private string sd;
        public string crUpgRmTy
        {
            get { return sd; }
            set { sd = value; }
        } //Property Upgrade Room Type Of This Reservation
        private string se;
        public string crUpgType
        {
            get { return se; }
            set { se = value; }
        } //Property Upgrade Type Of This Reservation
        private string sf;
        public string crUpgReason
        {
            get { return sf; }
            set { sf = value; }
        } //Property Upgrade Reason Of This Reservation
        private bool sg;
        /// <summary>
        /// The field defaults to false when never assigned.
        /// </summary>
        public bool crSharer
        {
            get { return sg; }
            set { sg = value; }
        } //Property Sharer Of This Reservation
        private bool sh;
        /// <summary>
        /// The field defaults to false, so an unset booking reads as not rate-fixed.
        /// </summary>
        public bool crRateFix
        {
            get { return sh; }
            set { sh = value; }
        } //Property Rate Fix Or Not Of This Reservation
        private string si;
        public string crGroupCode
        {
            get { return si; }
            set { si = value; }
        } //Property Group Code Of This Reservation
        private string sj;
        public string crCompanyCode
        {
            get { return sj; }
            set { sj = value; }
        } //Property Company Code Of This Reservation
        private string sk;
        public string crTrvAgentCode
        {
            get { return sk; }
            set { sk = value; }
        } //Property Travel Agent Code Of This Reservation
        private string sl;
        public string crSourceCode
        {
            get { return sl; }
            set { sl = value; }
        } //Property SourceCode Code Of This Reservation
        private string sm;
        public string crVouchNo
        {
            get { return sm; }
            set { sm = value; }
        } //Property Voucher No Of This Reservation
        private string sn;
        public string crRefNo
        {
            get { return sn; }
            set { sn = value; }
        } //Property Reference No Of This Reservation
        private string so;
        public string crResInst
        {
            get { return so; }
            set { so = value; }
        } //Property Reservation Instruction Of This Reservation
        private string sp;
        public string crGstSpReq
        {
            get { return sp; }
            set { sp = value; }
        } //Property Guest Special Request Of This Reservation
        private byte sq;
        public byte crStatus
        {
            get { return sq; }
            set { sq = value; }
        } //Property Status Of This Reservation
        private decimal sr;
        /// <summary>
        /// This total is stored as given and is not computed from crTariffAmt, crNights or
        /// crResTariff.
        /// </summary>
        public decimal crTotTrf
        {
            get { return sr; }
            set { sr = value; }
        } //Property Total Reservation Tariff Of This Reservation
        private double ss;
        /// <summary>
        /// The tax is a double while the tariff amounts are decimal, so combining them needs an
        /// explicit conversion in C#. Values such as 0.1 are held in binary, not as exact decimal
        /// fractions.
        /// </summary>
        public double crTax
        {
            get { return ss; }
            set { ss = value; }
        } //Property Total Tax Of This Reservation
        private string st;
        public string crIHRateCode
        {
            get { return st; }
            set { st = value; }
        }   //Property Rate Code Of This Reservation After Infohotel Request
        private string su;
        public string crIHRateNm
        {
            get { return su; }
            set { su = value; }
        } //Property Rate Name Of This Reservation After Infohotel Request
        private string sv;
        /// <summary>
        /// Arrival and departure times are kept as free strings, separate from the DateTime dates,
        /// so no time format is enforced here.
        /// </summary>
        public string ccArrTm
        {
            get { return sv; }
            set { sv = value; }
        } //Property Arrival Time Of This Reservation
        private string sw;
        public string ccDeptTm
        {
            get { return sw; }
            set { sw = value; }
        } //Property Departure Time Of This Reservation
        private string sx;
        public string crWebRef2
        {
            get { return sx; }
            set { sx = value; }
        } //Property Extra booking reference 2
        private string sy;
        public string crWebRef3
        {
            get { return sy; }
            set { sy = value; }
        } //Property Extra booking reference 3
        private string sz;
        public string crWebRef4
        {
            get { return sz; }
            set { sz = value; }
        } //Property Extra booking reference 4
        private string ta;
        public string crWebRef5
        {
            get { return ta; }
            set { ta = value; }
        } //Property Extra booking reference 5
        private string tb;
        /// <summary>
        /// Reference 1 is declared after references 2 to 5, but each reference has its own field,
        /// so the declaration order has no effect.
        /// </summary>
        public string crWebRef1
        {
            get { return tb; }
            set { tb = value; }
        } //Property Extra booking Reference 1
        private string tc;
        public string crWebRef6
        {
            get { return tc; }
            set { tc = value; }
        } //Property Extra booking reference 6
        private string td;
        public string crWebRef7
        {
            get { return td; }
            set { td = value; }
        } //Property Extra booking reference 7
        private string te;
        public string crWebRef8
        {
            get { return te; }
            set { te = value; }
        } //Property Extra booking reference 8
        private string tf;
        public string crWebRef9
        {
            get { return tf; }
            set { tf = value; }
        } //Property Extra booking reference 9
        private string tg;
        public string crWebRef10
        {
            get { return tg; }
            set { tg = value; }
        } //Property Extra booking reference 10
        private string th;
        public string crWebRef11
        {
            get { return th; }
            set { th = value; }
        } //Property Extra booking reference 11
        private string ti;
        public string crWebRef12
        {
            get { return ti; }
            set { ti = value; }
        } //Property Extra booking reference 12
        private string tj;
        public string crWebRef13
        {
            get { return tj; }
            set { tj = value; }
        } //Property Extra booking reference 13
        private string tk;
        public string crWebRef14
        {
            get { return tk; }
            set { tk = value; }
        } //Property Extra booking reference 14
        private string tl;
        public string crWebRef15
        {
            get { return tl; }
            set { tl = value; }
        } //Property Extra booking reference 15
        private string tm;
        public string crWebRef16
        {
            get { return tm; }
            set { tm = value; }
        } //Property Extra booking reference 16
        private string tn;
        public string crWebRef17
        {
            get { return tn; }
            set { tn = value; }
        } //Property Extra booking reference 17
        private string to;
        public string crWebRef18
        {
            get { return to; }
            set { to = value; }
        } //Property Extra booking reference 18
        private string tp;
        public string crWebRef19
        {
            get { return tp; }
            set { tp = value; }
        } //Property Extra booking reference 19
        private string tq;
        public string crWebRef20
        {
            get { return tq; }
            set { tq = value; }
        } //Property Extra booking reference 20
        private string tr;
        public string crWebRef21
        {
            get { return tr; }
            set { tr = value; }
        } //Property Extra booking reference 21
        private string ts;
        public string crWebRef22
        {
            get { return ts; }
            set { ts = value; }
        } //Property Extra booking reference 22
        private string tt;
        public string crWebRef23
        {
            get { return tt; }
            set { tt = value; }
        } //Property Extra booking reference 23
        private string tu;
        public string crWebRef24
        {
            get { return tu; }
            set { tu = value; }
        } //Property Extra booking reference 24
        private string tv;
        public string crWebRef25
        {
            get { return tv; }
            set { tv = value; }
        } //Property Extra booking reference 25
        private string tw;
        public string crWebRef26
        {
            get { return tw; }
            set { tw = value; }
        } //Property Extra booking reference 26
        private string tx;
        public string crWebRef27
        {
            get { return tx; }
            set { tx = value; }
        } //Property Extra booking reference 27
        private string ty;
        public string crWebRef28
        {
            get { return ty; }
            set { ty = value; }
        } //Property Extra booking reference 28
        private string tz;
        public string crWebRef29
        {
            get { return tz; }
            set { tz = value; }
        } //Property Extra booking reference 29
        private string ua;
        public string crWebRef30
        {
            get { return ua; }
            set { ua = value; }
        } //Property Extra booking reference 30
        private string ub;
        public string crUniqueId
        {
            get { return ub; }
            set { ub = value; }
        } //Property Unique Id Of This Reservation
        private int uc;
        public int crBlockNo
        {
            get { return uc; }
            set { uc = value; }
        } //Property For Block Reservation Block Number Of This Reservation
        private DateTime ud;
        /// <summary>
        /// The field defaults to DateTime.MinValue until set.
        /// </summary>
        public DateTime crTntDate
        {
            get { return ud; }
            set { ud = value; }
        } //Property Tentative Date Of This Reservation
        private DateTime ue;
        /// <summary>
        /// The field defaults to DateTime.MinValue until set, and 0 for the amount below, so an
        /// unset deposit request shows as those defaults rather than as null.
        /// </summary>
        public DateTime crDepReqDt
        {
            get { return ue; }
            set { ue = value; }
        } //Property Deposit Request Date Of This Reservation
        private decimal uf;
        public decimal crDepReqAmt
        {
            get { return uf; }
            set { uf = value; }
        } //Property Deposit Request Amount Of This Reservation
        private string ug;
        public string crPromotion
        {
            get { return ug; }
            set { ug = value; }
        } //Property Promotion Of This Reservation
        private crTariffSNX[] uh;
        /// <summary>
        /// The array is returned by reference and starts as null. An empty array and a null one are
        /// different states that callers may need to tell apart.
        /// </summary>
        public crTariffSNX[] crResTariff
        {
            get { return uh; }
            set { uh = value; }
        }  //Properties For Reservation Tariff Detail Like TariffDate,Amt,Taxable etc.
        private crGuestSNX[] ui;
        /// <summary>
        /// The guest array is null until assigned and is handed out by reference, so edits through
        /// the getter change this booking.
        /// </summary>
        public crGuestSNX[] crResGuest
        {
            get { return ui; }
            set { ui = value; }
        }     //Properties For Reservation Guest Detail Like Title,FName,LName,Gender,Address,Nationality etc.
        private crCompanySNX uj;
        /// <summary>
        /// The object is a reference and stays null until assigned. Readers of its members must
        /// check for null first.
        /// </summary>
        public crCompanySNX crResCompany
        {
            get { return uj; }
            set { uj = value; }
        }   //Properties For Reservation Company Detail Like CompanyCode,ShortName,Name,Title,FName,LName,Address,Phone,Fax,Email,Nationality,TaxNo,Type etc.
        private crTrvAgentSNX uk;
        public crTrvAgentSNX crResTrvAgent
        {
            get { return uk; }
            set { uk = value; }
        }   //Properties For Reservation Travel Agent Detail Like TrvAgentCode,ShortName,Name,Title,FName,LName,Address,Phone,Fax,Email,Nationality,TaxNo,Type etc.
        private crGroupSNX ul;
        public crGroupSNX crResGroup
        {
            get { return ul; }
            set { ul = value; }
        } //Properties For Reservation Group Detail GroupCode,ShortName,Name,Title,FName,LName,Address,Phone,Fax,Email,Nationality,TaxNo,Type etc.
        private crBookerSNX um;
        /// <summary>
        /// The field is null until assigned. It is a different field from the second crBookerSNX
        /// field further down, so setting this property leaves that one unchanged.
        /// </summary>
        public crBookerSNX crResBooker
        {
            get { return um; }
            set { um = value; }
        } //Properties For Reservation Booker Detail Like Booked By,Title,FName,LName,Phone,Email etc.

        #endregion Reservation Properties

        #region Other New Added Fields

        /// <summary>
        /// This second booker field has no property in this declaration and is separate from the
        /// crResBooker field.
        /// </summary>
        private crBookerSNX un;

        /// <summary>
        /// This array and the routing and charge arrays below start as null and are not exposed by
        /// a property here.
        /// </summary>
        private crPackage[] uo;

        private crRouting1[] up;

        private crRouting2[] uq;

        private crAutoCharge[] ur;

        /// <summary>
        /// The field stays null until some code in the class assigns it.
        /// </summary>
        private crPickDropSNX us;

        #endregion Other New Added Fields

        /// <summary>
        /// This string and the one below start as null and have no property in this declaration.
        /// </summary>
        private string ut;

        private string uu;

        #region IDS Reservation Fields
        /// <summary>
        /// The string fields in this region start as null and are not exposed by a property in this
        /// declaration.
        /// </summary>
        private string uv;

        private string uw;

        private string ux;

        private string uy;

        private string uz;

        private string va;

        private string vb;

        #endregion
    }
}
