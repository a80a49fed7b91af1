namespace ChannelManagerLib
{
    /// <summary>
    /// The channel's commission on a booking, as read from the message, for
    /// clsCommonData.fnCreateOTACommission (FO_RESERVE_OTA).
    /// </summary>
    public class clsCommission
    {
        public string CommissionAmount { get; set; }
        public string AmountBeforeTax { get; set; }
        public string CurrencyCode { get; set; }
        public clsCommissionTaxes CommissionTaxes { get; set; }
    }

    public class clsCommissionTaxes
    {
        public string Tax1 { get; set; }
        public string Tax2 { get; set; }
        public string Tax3 { get; set; }
        public string Tax4 { get; set; }
        public string Tax5 { get; set; }
        public string Tax6 { get; set; }
    }
}
