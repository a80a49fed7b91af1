namespace ChannelManagerLib
{
    /// <summary>
    /// One add-on of a booking (name, units, price per unit), for clsCommonData.fnCreateAddon.
    /// </summary>
    public class clsAddon
    {
        public string AddoNm { get; set; }
        public string NoOfunits { get; set; }
        public string PriceperUnit { get; set; }
    }
}
