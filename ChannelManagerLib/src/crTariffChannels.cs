using System;

namespace ChannelManagerLib
{
    /// <summary>
    /// One night's rate breakdown for one room type on this channel. As a struct it is copied whole
    /// on assignment and when passed by value, so changing a copy leaves the original untouched. A
    /// default instance has null strings, zero amounts and counts, and DateTime.MinValue as its
    /// date.
    /// </summary>
    public struct crTariffDEDGE
    {
        /// <summary>
        /// Holds a full DateTime, so a time part set here stays in the value. Two records for the
        /// same day compare unequal unless both are at midnight.
        /// </summary>
        public DateTime trDate;			// Date of Stay;
        public string trRoomType;		// Room Type;
        public string trRateCode;		// Rate Code;
        /// <summary>
        /// Stays null unless set. Readers must not assume it differs from, or falls back to,
        /// trRateCode.
        /// </summary>
        public string trRateCodeNew;	// New Rate Code;
        public string trCurrency;		// Rate Currency;
        /// <summary>
        /// Nothing in this struct links this rate to the Local and Foreign amount pairs. Each pair
        /// is stored as given and must be kept consistent by whoever fills it.
        /// </summary>
        public decimal trConvRate;		// Currency Conv. Rate;
        /// <summary>
        /// A byte holds 0 to 255. A larger count wraps in an unchecked cast and throws in a checked
        /// one.
        /// </summary>
        public byte trCount;			// No. of Rooms sold;
        /// <summary>
        /// The adult and the three child counts are separate bytes, each limited to 0 to 255. They
        /// are not summed or checked against trCount here.
        /// </summary>
        public byte trAdlCnt;			// No. of Adult;
        public byte trCh1Cnt;			// No. of Child 1;
        public byte trCh2Cnt;			// No. of Child 2;
        public byte trCh3Cnt;			// No. of Child 3;
        public decimal trTariff;		// Room Rate - Local;
        public decimal trTariffForn;	// Room Rate - Foreign;
        public decimal trAdlAmt;		// Per Adult Amt - Local;
        public decimal trAdlAmtForn;	// Per Adult Amt - Foreign;
        public decimal trCh1Amt;		// Per Child1 Amt - Local;
        public decimal trCh1AmtForn;	// Per Child1 Amt - Foreign;
        public decimal trCh2Amt;		// Per Child2 Amt - Local;
        public decimal trCh2AmtForn;	// Per Child2 Amt - Foreign;
        public decimal trCh3Amt;		// Per Child3 Amt - Local;
        /// <summary>
        /// Foreign counterpart of trCh3Amt under this field name. Any code that reads the record by
        /// name has to use this exact spelling.
        /// </summary>
        public decimal trCh3AmtFron;	// Per Child3 Amt - Foreign;
        public decimal trPlanAdult;		// Plan Type Amt - Adult - Local;
        public decimal trPlanAdultForn;	// Plan Type Amt - Adult - Foreign;
        public decimal trPlanCh1;		// Plan Type Amt - Child 1 - Local;
        public decimal trPlanCh1Forn;	// Plan Type Amt - Child 1 - Foreign;
        public decimal trPlanCh2;		// Plan Type Amt - Child 2 - Local;
        public decimal trPlanCh2Forn;	// Plan Type Amt - Child 2 - Foreign;
        public decimal trPlanCh3;		// Plan Type Amt - Child 3 - Local;
        public decimal trPlanCh3Forn;	// Plan Type Amt - Child 3 - Foreign;
        /// <summary>
        /// Percent and amount discounts are kept side by side. Nothing here says which one wins
        /// when both are non-zero.
        /// </summary>
        public decimal trDiscPer;		// Discount - Percent;
        public decimal trDiscAmt;		// Discount Amt - Local;
        public decimal trDiscAmtForn;	// Discount Amt - Foreign;
        public string trDiscRes;		// Discount Reason Desc.;
        public string trDiscType;		// Discount Type;
        /// <summary>
        /// Four generic local amounts, each paired by number with trAmtForn1 to trAmtForn4.
        /// </summary>
        public decimal trAmt1;		// Amt 1 Local;
        public decimal trAmt2;		// Amt 2 Local;
        public decimal trAmt3;		// Amt 3 Local;
        public decimal trAmt4;		// Amt 4 Local;
        public decimal trAmtForn1;	// Amt 1 Foreign;
        public decimal trAmtForn2;	// Amt 2 Foreign;
        public decimal trAmtForn3;	// Amt 3 Foreign;
        public decimal trAmtForn4;	// Amt 4 Foreign;
    }
    /// <summary>
    /// Same layout and default values as crTariffDEDGE, kept as its own type. A field added to one
    /// of these tariff structs is not added to the others.
    /// </summary>
    public struct crTariffRTR
    {
        public DateTime trDate;			// Date of Stay;
        public string trRoomType;		// Room Type;
        public string trRateCode;		// Rate Code;
        public string trRateCodeNew;	// New Rate Code;
        public string trCurrency;		// Rate Currency;
        public decimal trConvRate;		// Currency Conv. Rate;
        public byte trCount;			// No. of Rooms sold;
        public byte trAdlCnt;			// No. of Adult;
        public byte trCh1Cnt;			// No. of Child 1;
        public byte trCh2Cnt;			// No. of Child 2;
        public byte trCh3Cnt;			// No. of Child 3;
        public decimal trTariff;		// Room Rate - Local;
        public decimal trTariffForn;	// Room Rate - Foreign;
        public decimal trAdlAmt;		// Per Adult Amt - Local;
        public decimal trAdlAmtForn;	// Per Adult Amt - Foreign;
        public decimal trCh1Amt;		// Per Child1 Amt - Local;
        public decimal trCh1AmtForn;	// Per Child1 Amt - Foreign;
        public decimal trCh2Amt;		// Per Child2 Amt - Local;
        public decimal trCh2AmtForn;	// Per Child2 Amt - Foreign;
        public decimal trCh3Amt;		// Per Child3 Amt - Local;
        public decimal trCh3AmtFron;	// Per Child3 Amt - Foreign;
        public decimal trPlanAdult;		// Plan Type Amt - Adult - Local;
        public decimal trPlanAdultForn;	// Plan Type Amt - Adult - Foreign;
        public decimal trPlanCh1;		// Plan Type Amt - Child 1 - Local;
        public decimal trPlanCh1Forn;	// Plan Type Amt - Child 1 - Foreign;
        public decimal trPlanCh2;		// Plan Type Amt - Child 2 - Local;
        public decimal trPlanCh2Forn;	// Plan Type Amt - Child 2 - Foreign;
        public decimal trPlanCh3;		// Plan Type Amt - Child 3 - Local;
        public decimal trPlanCh3Forn;	// Plan Type Amt - Child 3 - Foreign;
        public decimal trDiscPer;		// Discount - Percent;
        public decimal trDiscAmt;		// Discount Amt - Local;
        public decimal trDiscAmtForn;	// Discount Amt - Foreign;
        public string trDiscRes;		// Discount Reason Desc.;
        public string trDiscType;		// Discount Type;
        public decimal trAmt1;		// Amt 1 Local;
        public decimal trAmt2;		// Amt 2 Local;
        public decimal trAmt3;		// Amt 3 Local;
        public decimal trAmt4;		// Amt 4 Local;
        public decimal trAmtForn1;	// Amt 1 Foreign;
        public decimal trAmtForn2;	// Amt 2 Foreign;
        public decimal trAmtForn3;	// Amt 3 Foreign;
        public decimal trAmtForn4;	// Amt 4 Foreign;
    }
    /// <summary>
    /// Same fields as the other tariff structs. The types cannot be assigned to one another, so
    /// moving data between them means copying field by field.
    /// </summary>
    public struct crTariffSNX
    {
        public DateTime trDate;			// Date of Stay;
        public string trRoomType;		// Room Type;
        public string trRateCode;		// Rate Code;
        public string trRateCodeNew;	// New Rate Code;
        public string trCurrency;		// Rate Currency;
        public decimal trConvRate;		// Currency Conv. Rate;
        public byte trCount;			// No. of Rooms sold;
        public byte trAdlCnt;			// No. of Adult;
        public byte trCh1Cnt;			// No. of Child 1;
        public byte trCh2Cnt;			// No. of Child 2;
        public byte trCh3Cnt;			// No. of Child 3;
        public decimal trTariff;		// Room Rate - Local;
        public decimal trTariffForn;	// Room Rate - Foreign;
        public decimal trAdlAmt;		// Per Adult Amt - Local;
        public decimal trAdlAmtForn;	// Per Adult Amt - Foreign;
        public decimal trCh1Amt;		// Per Child1 Amt - Local;
        public decimal trCh1AmtForn;	// Per Child1 Amt - Foreign;
        public decimal trCh2Amt;		// Per Child2 Amt - Local;
        public decimal trCh2AmtForn;	// Per Child2 Amt - Foreign;
        public decimal trCh3Amt;		// Per Child3 Amt - Local;
        public decimal trCh3AmtFron;	// Per Child3 Amt - Foreign;
        public decimal trPlanAdult;		// Plan Type Amt - Adult - Local;
        public decimal trPlanAdultForn;	// Plan Type Amt - Adult - Foreign;
        public decimal trPlanCh1;		// Plan Type Amt - Child 1 - Local;
        public decimal trPlanCh1Forn;	// Plan Type Amt - Child 1 - Foreign;
        public decimal trPlanCh2;		// Plan Type Amt - Child 2 - Local;
        public decimal trPlanCh2Forn;	// Plan Type Amt - Child 2 - Foreign;
        public decimal trPlanCh3;		// Plan Type Amt - Child 3 - Local;
        public decimal trPlanCh3Forn;	// Plan Type Amt - Child 3 - Foreign;
        public decimal trDiscPer;		// Discount - Percent;
        public decimal trDiscAmt;		// Discount Amt - Local;
        public decimal trDiscAmtForn;	// Discount Amt - Foreign;
        public string trDiscRes;		// Discount Reason Desc.;
        public string trDiscType;		// Discount Type;
        public decimal trAmt1;		// Amt 1 Local;
        public decimal trAmt2;		// Amt 2 Local;
        public decimal trAmt3;		// Amt 3 Local;
        public decimal trAmt4;		// Amt 4 Local;
        public decimal trAmtForn1;	// Amt 1 Foreign;
        public decimal trAmtForn2;	// Amt 2 Foreign;
        public decimal trAmtForn3;	// Amt 3 Foreign;
        public decimal trAmtForn4;	// Amt 4 Foreign;
    }
    /// <summary>
    /// Same layout as the other tariff structs, with the same default values.
    /// </summary>
    public struct crTariffSTM
    {
        public DateTime trDate;			// Date of Stay;
        public string trRoomType;		// Room Type;
        public string trRateCode;		// Rate Code;
        public string trRateCodeNew;	// New Rate Code;
        public string trCurrency;		// Rate Currency;
        public decimal trConvRate;		// Currency Conv. Rate;
        public byte trCount;			// No. of Rooms sold;
        public byte trAdlCnt;			// No. of Adult;
        public byte trCh1Cnt;			// No. of Child 1;
        public byte trCh2Cnt;			// No. of Child 2;
        public byte trCh3Cnt;			// No. of Child 3;
        public decimal trTariff;		// Room Rate - Local;
        public decimal trTariffForn;	// Room Rate - Foreign;
        public decimal trAdlAmt;		// Per Adult Amt - Local;
        public decimal trAdlAmtForn;	// Per Adult Amt - Foreign;
        public decimal trCh1Amt;		// Per Child1 Amt - Local;
        public decimal trCh1AmtForn;	// Per Child1 Amt - Foreign;
        public decimal trCh2Amt;		// Per Child2 Amt - Local;
        public decimal trCh2AmtForn;	// Per Child2 Amt - Foreign;
        public decimal trCh3Amt;		// Per Child3 Amt - Local;
        public decimal trCh3AmtFron;	// Per Child3 Amt - Foreign;
        public decimal trPlanAdult;		// Plan Type Amt - Adult - Local;
        public decimal trPlanAdultForn;	// Plan Type Amt - Adult - Foreign;
        public decimal trPlanCh1;		// Plan Type Amt - Child 1 - Local;
        public decimal trPlanCh1Forn;	// Plan Type Amt - Child 1 - Foreign;
        public decimal trPlanCh2;		// Plan Type Amt - Child 2 - Local;
        public decimal trPlanCh2Forn;	// Plan Type Amt - Child 2 - Foreign;
        public decimal trPlanCh3;		// Plan Type Amt - Child 3 - Local;
        public decimal trPlanCh3Forn;	// Plan Type Amt - Child 3 - Foreign;
        public decimal trDiscPer;		// Discount - Percent;
        public decimal trDiscAmt;		// Discount Amt - Local;
        public decimal trDiscAmtForn;	// Discount Amt - Foreign;
        public string trDiscRes;		// Discount Reason Desc.;
        public string trDiscType;		// Discount Type;
        public decimal trAmt1;		// Amt 1 Local;
        public decimal trAmt2;		// Amt 2 Local;
        public decimal trAmt3;		// Amt 3 Local;
        public decimal trAmt4;		// Amt 4 Local;
        public decimal trAmtForn1;	// Amt 1 Foreign;
        public decimal trAmtForn2;	// Amt 2 Foreign;
        public decimal trAmtForn3;	// Amt 3 Foreign;
        public decimal trAmtForn4;	// Amt 4 Foreign;
    }
    /// <summary>
    /// Same layout as the other tariff structs. It shares the trCh3AmtFron field name with them.
    /// </summary>
    public struct crTariffTC
    {
        public DateTime trDate;			// Date of Stay;
        public string trRoomType;		// Room Type;
        public string trRateCode;		// Rate Code;
        public string trRateCodeNew;	// New Rate Code;
        public string trCurrency;		// Rate Currency;
        public decimal trConvRate;		// Currency Conv. Rate;
        public byte trCount;			// No. of Rooms sold;
        public byte trAdlCnt;			// No. of Adult;
        public byte trCh1Cnt;			// No. of Child 1;
        public byte trCh2Cnt;			// No. of Child 2;
        public byte trCh3Cnt;			// No. of Child 3;
        public decimal trTariff;		// Room Rate - Local;
        public decimal trTariffForn;	// Room Rate - Foreign;
        public decimal trAdlAmt;		// Per Adult Amt - Local;
        public decimal trAdlAmtForn;	// Per Adult Amt - Foreign;
        public decimal trCh1Amt;		// Per Child1 Amt - Local;
        public decimal trCh1AmtForn;	// Per Child1 Amt - Foreign;
        public decimal trCh2Amt;		// Per Child2 Amt - Local;
        public decimal trCh2AmtForn;	// Per Child2 Amt - Foreign;
        public decimal trCh3Amt;		// Per Child3 Amt - Local;
        public decimal trCh3AmtFron;	// Per Child3 Amt - Foreign;
        public decimal trPlanAdult;		// Plan Type Amt - Adult - Local;
        public decimal trPlanAdultForn;	// Plan Type Amt - Adult - Foreign;
        public decimal trPlanCh1;		// Plan Type Amt - Child 1 - Local;
        public decimal trPlanCh1Forn;	// Plan Type Amt - Child 1 - Foreign;
        public decimal trPlanCh2;		// Plan Type Amt - Child 2 - Local;
        public decimal trPlanCh2Forn;	// Plan Type Amt - Child 2 - Foreign;
        public decimal trPlanCh3;		// Plan Type Amt - Child 3 - Local;
        public decimal trPlanCh3Forn;	// Plan Type Amt - Child 3 - Foreign;
        public decimal trDiscPer;		// Discount - Percent;
        public decimal trDiscAmt;		// Discount Amt - Local;
        public decimal trDiscAmtForn;	// Discount Amt - Foreign;
        public string trDiscRes;		// Discount Reason Desc.;
        public string trDiscType;		// Discount Type;
        public decimal trAmt1;		// Amt 1 Local;
        public decimal trAmt2;		// Amt 2 Local;
        public decimal trAmt3;		// Amt 3 Local;
        public decimal trAmt4;		// Amt 4 Local;
        public decimal trAmtForn1;	// Amt 1 Foreign;
        public decimal trAmtForn2;	// Amt 2 Foreign;
        public decimal trAmtForn3;	// Amt 3 Foreign;
        public decimal trAmtForn4;	// Amt 4 Foreign;
    }
}
