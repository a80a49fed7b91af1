/*
 * Holds link records as plain data objects. Three classes share the same five identifying strings
 * (company id and name, ChmgrId, hotel code, link code). Each class then adds its own fields for a
 * property, a room type or a rate type. Every property only reads or writes a private string
 * field, with no validation, conversion or defaults, so unset values stay null. No member depends
 * on another or on call order.
 */
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Net.Mail;

namespace ChannelManagerLib
{
    /// <summary>
    /// Record for one property link: the shared identifiers plus user name and password strings,
    /// IDContext, Active, LOC_ID and several indicator and check values.
    /// </summary>
    public class clsPropertyLinkData
    {
        private string _CompanyId;
        private string _CompanyName;
        private string _ChmgrId;
        private string _HotelCode;
        private string _LinkCode;
        private string _UserName;
        private string _UserPassword;
        private string _IDContext;
        /// <summary>
        /// This flag and the Ind and Chk fields below are stored as strings, so any text a caller
        /// sets is returned unchanged; nothing here parses them to bool.
        /// </summary>
        private string _Active;
        private string _ResInd;
        private string _InvInd;
        private string _RateInd;
        private string _LOC_ID;
        private string _ChkRatexml;
        private string _ChkBookingModifi;
        private string _ChkOverbkngConsiderInv;

        /// <summary>
        /// Each property is a direct pass-through to its backing field, so null or an empty string
        /// is accepted and read back as is.
        /// </summary>
        public string CompanyId { get => _CompanyId; set => _CompanyId = value; }

        public string CompanyName { get => _CompanyName; set => _CompanyName = value; }

        public string ChmgrId { get => _ChmgrId; set => _ChmgrId = value; }

        public string HotelCode { get => _HotelCode; set => _HotelCode = value; }

        public string LinkCode { get => _LinkCode; set => _LinkCode = value; }

        public string UserName { get => _UserName; set => _UserName = value; }

        public string UserPassword { get => _UserPassword; set => _UserPassword = value; }

        public string IDContext { get => _IDContext; set => _IDContext = value; }

        public string Active { get => _Active; set => _Active = value; }

        public string ResInd { get => _ResInd; set => _ResInd = value; }

        public string InvInd { get => _InvInd; set => _InvInd = value; }

        public string RateInd { get => _RateInd; set => _RateInd = value; }

        public string LOC_ID { get => _LOC_ID; set => _LOC_ID = value; }

        public string ChkRatexml { get => _ChkRatexml; set => _ChkRatexml = value; }

        public string ChkBookingModifi { get => _ChkBookingModifi; set => _ChkBookingModifi = value; }

        public string ChkOverbkngConsiderInv { get => _ChkOverbkngConsiderInv; set => _ChkOverbkngConsiderInv = value; }
    }

    /// <summary>
    /// Record for one room type link: the shared identifiers plus txtRoomTypeCode, Active, RTypeID
    /// and RTyName, stored the same way as clsPropertyLinkData.
    /// </summary>
    public class clsRoomTypeLinkData
    {
        private string _CompanyId;
        private string _CompanyName;
        private string _ChmgrId;
        private string _HotelCode;
        private string _LinkCode;
        private string _txtRoomTypeCode;
        private string _Active;
        private string _RTypeID;
        private string _RTyName;


        public string CompanyId { get => _CompanyId; set => _CompanyId = value; }

        public string CompanyName { get => _CompanyName; set => _CompanyName = value; }

        public string ChmgrId { get => _ChmgrId; set => _ChmgrId = value; }

        public string HotelCode { get => _HotelCode; set => _HotelCode = value; }

        public string LinkCode { get => _LinkCode; set => _LinkCode = value; }

        public string txtRoomTypeCode { get => _txtRoomTypeCode; set => _txtRoomTypeCode = value; }

        public string Active { get => _Active; set => _Active = value; }

        public string RTypeID { get => _RTypeID; set => _RTypeID = value; }

        public string RTyName { get => _RTyName; set => _RTyName = value; }





    }

    /// <summary>
    /// Rate type counterpart of clsRoomTypeLinkData, with chrmgRateType, RateTypeID and
    /// RateTypeName in place of the room type fields.
    /// </summary>
    public class clsRateTypeLinkData
    {
        private string _CompanyId;
        private string _CompanyName;
        private string _ChmgrId;
        private string _HotelCode;
        private string _LinkCode;
        private string _chrmgRateType;
        private string _Active;
        /// <summary>
        /// The id and the name are independent strings with nothing tying them together, so the
        /// caller must keep them consistent.
        /// </summary>
        private string _RateTypeID;
        private string _RateTypeName;

        public string CompanyId { get => _CompanyId; set => _CompanyId = value; }

        public string CompanyName { get => _CompanyName; set => _CompanyName = value; }

        public string ChmgrId { get => _ChmgrId; set => _ChmgrId = value; }

        public string HotelCode { get => _HotelCode; set => _HotelCode = value; }

        public string LinkCode { get => _LinkCode; set => _LinkCode = value; }

        public string chrmgRateType { get => _chrmgRateType; set => _chrmgRateType = value; }

        public string Active { get => _Active; set => _Active = value; }

        public string RateTypeID { get => _RateTypeID; set => _RateTypeID = value; }

        public string RateTypeName { get => _RateTypeName; set => _RateTypeName = value; }
    }
}
