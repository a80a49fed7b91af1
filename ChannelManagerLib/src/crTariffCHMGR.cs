/*
 * Holds the same per-day tariff fields as crTariff, with the same order and types, in a separate
 * struct. These include the date, codes, currency, conversion rate, Byte counts and base and Forn
 * Decimal amount pairs. Converting between the two means copying each field, and nothing is
 * derived inside the struct.
 */
using System;

namespace ChannelManagerLib
{
    public struct crTariffCHMGR
    {
        /// <summary>
        /// Unset, this reads DateTime.MinValue, each Decimal reads 0 and each string reads null.
        /// </summary>
        public DateTime trDate;
        public string trRoomType;
        public string trRateCode;
        public string trRateCodeNew;
        public string trCurrency;
        public Decimal trConvRate;
        /// <summary>
        /// The Byte counts hold only 0 to 255. An unchecked cast of 300 stores 44, while a checked
        /// cast throws OverflowException.
        /// </summary>
        public Byte trCount;
        public Byte trAdlCnt;
        public Byte trCh1Cnt;
        public Byte trCh2Cnt;
        public Byte trCh3Cnt;
        public Decimal trTariff;
        public Decimal trTariffForn;
        public Decimal trAdlAmt;
        public Decimal trAdlAmtForn;
        public Decimal trCh1Amt;
        public Decimal trCh1AmtForn;
        public Decimal trCh2Amt;
        public Decimal trCh2AmtForn;
        public Decimal trCh3Amt;
        /// <summary>
        /// Pairs with trCh3Amt as the matching Forn value, using the field name as it stands.
        /// </summary>
        public Decimal trCh3AmtFron;
        public Decimal trPlanAdult;
        public Decimal trPlanAdultForn;
        public Decimal trPlanCh1;
        public Decimal trPlanCh1Forn;
        public Decimal trPlanCh2;
        public Decimal trPlanCh2Forn;
        public Decimal trPlanCh3;
        public Decimal trPlanCh3Forn;
        /// <summary>
        /// Stored beside trDiscAmt without any calculation, so the two can disagree unless callers
        /// keep them consistent.
        /// </summary>
        public Decimal trDiscPer;
        public Decimal trDiscAmt;
        public Decimal trDiscAmtForn;
        public string trDiscRes;
        public string trDiscType;
        public Decimal trAmt1;
        public Decimal trAmt2;
        public Decimal trAmt3;
        public Decimal trAmt4;
        public Decimal trAmtForn1;
        public Decimal trAmtForn2;
        public Decimal trAmtForn3;
        public Decimal trAmtForn4;
    }

}
