/*
 * Holds one price entry as three strings (a currency, a date and a sell rate), passed through
 * unchanged.
 */
namespace ChannelManagerLib.Ixtenix
{
    class clsPrices
    {
        private string _currency;
        private string _date;
        /// <summary>
        /// Date and rate stay text; nothing here parses or checks them.
        /// </summary>
        private string _sell_rate;
        public string currency
        {
            get { return _currency; }
            set { _currency = value; }
        }
        public string date
        {
            get { return _date; }
            set { _date = value; }
        }
        public string sell_rate
        {
            get { return _sell_rate; }
            set { _sell_rate = value; }
        }
    }
}
