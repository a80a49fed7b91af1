/*
 * Carries one day's tariff as public struct fields: date, room type and rate codes, currency and
 * conversion rate, guest counts, and paired Decimal amounts with Forn-suffixed counterparts for
 * tariff, per-person charges, plans, discount and four extra amounts. Nothing is computed here, so
 * any link between a base amount, its Forn pair and trConvRate depends on the code that fills it.
 */
using System;

namespace ChannelManagerLib
{
    public struct crTariff
    {
        /// <summary>
        /// Reads DateTime.MinValue when unset, and the Decimal fields read 0.
        /// </summary>
        public DateTime trDate;
        public string trRoomType;
        public string trRateCode;
        public string trRateCodeNew;
        public string trCurrency;
        /// <summary>
        /// Stored only; no field in this struct is derived from it.
        /// </summary>
        public Decimal trConvRate;
        /// <summary>
        /// The five count fields are Bytes, limited to 0 to 255. A count computed as 256 and cast
        /// unchecked stores 0, while a checked cast throws OverflowException.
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
        /// Pairs with trCh3Amt, just as each other *Forn field pairs with its base amount.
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
        /// trDiscPer, trDiscAmt and trDiscAmtForn are set independently, so a percentage here is
        /// not applied to any amount by this type.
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
