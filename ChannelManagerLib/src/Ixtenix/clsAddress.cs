/*
 * Holds a postal address as five separate strings, each read and written unchanged through its
 * property with no checks or conversion.
 */
namespace ChannelManagerLib.Ixtenix
{
    /// <summary>
    /// Internal by default, so only this assembly can use it; every field stays null until its
    /// property is set.
    /// </summary>
    class clsAddress
    {
        private string _address_line1;
        private string _postal_code;
        private string _city;
        private string _state;
        private string _country_code;
        public string address_line1
        {
            get { return _address_line1; }
            set { _address_line1 = value; }
        }
        public string postal_code
        {
            get { return _postal_code; }
            set { _postal_code = value; }
        }
        public string city
        {
            get { return _city; }
            set { _city = value; }
        }
        public string state
        {
            get { return _state; }
            set { _state = value; }
        }
        /// <summary>
        /// Stored exactly as given; no format or length is enforced.
        /// </summary>
        public string country_code
        {
            get { return _country_code; }
            set { _country_code = value; }
        }
    }
}
