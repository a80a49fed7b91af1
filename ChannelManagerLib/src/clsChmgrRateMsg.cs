/*
 * Holds one rate message as a plain bag of string values, with no behaviour of its own: callers
 * fill it through the property setters and read the same values back through the getters. Every
 * field is a string, so no date, number or currency format is parsed or checked here, and any
 * field never set reads back as null.
 */
using System;

namespace ChannelManagerLib
{
    /// <summary>
    /// The class has no constructor or methods beyond the property accessors, so an instance starts
    /// with every value null until set.
    /// </summary>
    public class clsChmgrRateMsg
    {
        #region CLASS VARIABLES                 '**----- WMA-582 Set Web Console Rate(Lead Rate) "To Channel manager"
        /// <summary>
        /// The date range is kept as two independent strings, so nothing here checks that FROM_DT
        /// comes before TO_DT or that either is a valid date.
        /// </summary>
        private string _fromDt;
        private string _toDt;
        private string _currencyId;
        /// <summary>
        /// These seven values are held separately, with one field and one matching property each.
        /// </summary>
        private string _w1;
        private string _w2;
        private string _w3;
        private string _w4;
        private string _w5;
        private string _w6;
        private string _w7;
        private string _isoCd3;
        /// <summary>
        /// The tariff values are strings as well, so a value such as "120.50" is stored exactly as
        /// given, and arithmetic on it needs parsing by the reader.
        /// </summary>
        private string _tarSingle;
        private string _tarDouble;
        private string _tarQuadr;
        private string _tarTripple;
        private string _extraAdult;
        private string _extraChild;
        /// <summary>
        /// Identifiers are stored as text, so no numeric range or existence check applies to them
        /// in this class.
        /// </summary>
        private string _roomTyId;
        private string _rateTyId;
        /// <summary>
        /// The GDS rate and room types sit beside RATETYID and ROOMTYID as separate fields, and
        /// nothing here keeps the two pairs in step.
        /// </summary>
        private string _gdsRateType;
        private string _gdsRoomType;
        /// <summary>
        /// W_ADL1 to W_ADL4, W_EADL and W_ECHL1 are only stored and returned, and setting one
        /// leaves every other field unchanged.
        /// </summary>
        private string _wAdl1;
        private string _wAdl2;
        private string _wAdl3;
        private string _wAdl4;
        private string _wEadl;
        private string _wEchl1;
        #endregion

        #region CLASS PROPERTIES
        /// <summary>
        /// Each property reads and writes its own backing field directly, so a getter returns
        /// exactly the last value set, including null or an empty string.
        /// </summary>
        public string FROM_DT
        {
            get { return _fromDt; }
            set { _fromDt = value; }
        }
        public string TO_DT
        {
            get { return _toDt; }
            set { _toDt = value; }
        }
        public string CURRENCY_ID
        {
            get { return _currencyId; }
            set { _currencyId = value; }
        }
        public string W_1
        {
            get { return _w1; }
            set { _w1 = value; }
        }
        public string W_2
        {
            get { return _w2; }
            set { _w2 = value; }
        }
        public string W_3
        {
            get { return _w3; }
            set { _w3 = value; }
        }
        public string W_4
        {
            get { return _w4; }
            set { _w4 = value; }
        }
        public string W_5
        {
            get { return _w5; }
            set { _w5 = value; }
        }
        public string W_6
        {
            get { return _w6; }
            set { _w6 = value; }
        }
        public string W_7
        {
            get { return _w7; }
            set { _w7 = value; }
        }
        public string ISO_CD3
        {
            get { return _isoCd3; }
            set { _isoCd3 = value; }
        }
        public string TAR_SINGLE
        {
            get { return _tarSingle; }
            set { _tarSingle = value; }
        }
        public string TAR_DOUBLE
        {
            get { return _tarDouble; }
            set { _tarDouble = value; }
        }
        public string TAR_QUADR
        {
            get { return _tarQuadr; }
            set { _tarQuadr = value; }
        }
        public string TAR_TRIPPLE
        {
            get { return _tarTripple; }
            set { _tarTripple = value; }
        }
        public string EXTRA_ADULT
        {
            get { return _extraAdult; }
            set { _extraAdult = value; }
        }
        public string EXTRA_CHILD
        {
            get { return _extraChild; }
            set { _extraChild = value; }
        }
        public string ROOMTYID
        {
            get { return _roomTyId; }
            set { _roomTyId = value; }
        }
        public string RATETYID
        {
            get { return _rateTyId; }
            set { _rateTyId = value; }
        }
        public string GDSRATETYPE
        {
            get { return _gdsRateType; }
            set { _gdsRateType = value; }
        }
        public string GDSROOMTYPE
        {
            get { return _gdsRoomType; }
            set { _gdsRoomType = value; }
        }
        public string W_ADL1
        {
            get { return _wAdl1; }
            set { _wAdl1 = value; }
        }
        public string W_ADL2
        {
            get { return _wAdl2; }
            set { _wAdl2 = value; }
        }
        public string W_ADL3
        {
            get { return _wAdl3; }
            set { _wAdl3 = value; }
        }
        public string W_ADL4
        {
            get { return _wAdl4; }
            set { _wAdl4 = value; }
        }

        /// <summary>
        /// Like the other setters, this one accepts any string without checking it against the
        /// other values.
        /// </summary>
        public string W_EADL
        {
            get { return _wEadl; }
            set { _wEadl = value; }
        }
        /// <summary>
        /// W_ECHL1 is the last value in the message, and its backing field starts as null like all
        /// the others.
        /// </summary>
        public string W_ECHL1
        {
            get { return _wEchl1; }
            set { _wEchl1 = value; }
        }
        #endregion
    }
}
