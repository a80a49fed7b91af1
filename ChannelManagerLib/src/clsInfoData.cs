/*
 * A plain data holder with seven string fields, each exposed through a public property whose
 * getter and setter read and write that field directly, with no checks or conversion.
 */
namespace ChannelManagerLib
{
    /// <summary>
    /// No constructor or initialisers set the fields, so every property returns null until it is
    /// assigned.
    /// </summary>
    public class clsInfoData
    {
        
        private string _CompanyId;        
        private string _CompanyName;        
        private string _ChmgrId;        
        private string _ddlGdsInf_RS;        
        private string _chk_RS;        
        private string _txtGdsUrl_RS;        
        private string _hdnHotelCode_RS;

        /// <summary>
        /// Setters store any string unchanged, including null or empty values.
        /// </summary>
        public string CompanyId
        {
            get { return this._CompanyId; }
            set { this._CompanyId = value; }
        }

        public string CompanyName
        {
            get { return this._CompanyName; }
            set { this._CompanyName = value; }
        }

        public string ChmgrId
        {
            get { return this._ChmgrId; }
            set { this._ChmgrId = value; }
        }

        public string ddlGdsInf_RS
        {
            get { return this._ddlGdsInf_RS; }
            set { this._ddlGdsInf_RS = value; }
        }

        public string chk_RS
        {
            get { return this._chk_RS; }
            set { this._chk_RS = value; }
        }

        public string txtGdsUrl_RS
        {
            get { return this._txtGdsUrl_RS; }
            set { this._txtGdsUrl_RS = value; }
        }

        /// <summary>
        /// No property depends on another, so they can be set and read in any order.
        /// </summary>
        public string hdnHotelCode_RS
        {
            get { return this._hdnHotelCode_RS; }
            set { this._hdnHotelCode_RS = value; }
        }
    }
}
