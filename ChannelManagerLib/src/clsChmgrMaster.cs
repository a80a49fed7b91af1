namespace ChannelManagerLib
{
    /// <summary>
    /// The channel manager's own row (YYINTM0101) as the setup form hands it to
    /// GetChannelManagerTrans.fnSaveChannelManager. Flags are text: "1" is set, anything else clear.
    /// </summary>
    public class clsChmgrMaster
    {
        public string CompanyId { get; set; }
        public string chmrgCode { get; set; }
        public string chmrgName { get; set; }
        public string chmrgUser { get; set; }
        public string HotalCode { get; set; }
        public string Currency { get; set; }
        public string ReservationNext { get; set; }
        public string Inclusivetax { get; set; }
        public string Active { get; set; }
        public string PMSInvAppl { get; set; }
        public string LinkCode { get; set; }
    }
}
