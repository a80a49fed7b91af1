namespace ChannelManagerLib
{
    /// <summary>
    /// Contact and address details for one agent. As a struct it is copied on assignment, and every
    /// field is null until set, so callers must handle null rather than empty strings.
    /// </summary>
    public struct crTrvAgent
    {
        /// <summary>
        /// Stays null until assigned. Code that uses it as a lookup key has to guard against a
        /// default instance.
        /// </summary>
        public string trCode;			// MA Code;
        public string trName;			// MA Name;
        public string trAdd1;			// MA Address 1;
        public string trAdd2;			// MA Address 2;
        public string trAdd3;			// MA Address 3;
        public string trCity;			// MA City;
        /// <summary>
        /// Stored as a string, so leading zeros and letters are kept as given.
        /// </summary>
        public string trZip;			// MA Pincode;
        public string trState;			// MA State;
        public string trCountry;		// MA Country;
        /// <summary>
        /// Phone, fax and mobile are free-text strings with no format enforced here.
        /// </summary>
        public string trTel1;			// MA Phone 1;
        public string trTel2;			// MA Phone 2;
        public string trFax;			// MA Fax;
        public string trMobile;			// MA Mobile;
        /// <summary>
        /// Two separate email slots with no validation here. Either one may be null.
        /// </summary>
        public string trEmail1;			// Email-1;
        public string trEmail2;			// Email-2;
        public string trWeb;			// Web Site;
        public string trContNm;			// Contact Person;
    }
    /// <summary>
    /// Same fields as crTrvAgent under a separate type. Converting between them needs a
    /// field-by-field copy.
    /// </summary>
    public struct crTrvAgentCHMGR
    {
        public string trCode;			// MA Code;
        public string trName;			// MA Name;
        public string trAdd1;			// MA Address 1;
        public string trAdd2;			// MA Address 2;
        public string trAdd3;			// MA Address 3;
        public string trCity;			// MA City;
        public string trZip;			// MA Pincode;
        public string trState;			// MA State;
        public string trCountry;		// MA Country;
        public string trTel1;			// MA Phone 1;
        public string trTel2;			// MA Phone 2;
        public string trFax;			// MA Fax;
        public string trMobile;			// MA Mobile;
        public string trEmail1;			// Email-1;
        public string trEmail2;			// Email-2;
        public string trWeb;			// Web Site;
        public string trContNm;			// Contact Person;
    }
    /// <summary>
    /// Same layout as crTrvAgent, with all fields null by default.
    /// </summary>
    public struct crTrvAgentDEDGE
    {
        public string trCode;			// MA Code;
        public string trName;			// MA Name;
        public string trAdd1;			// MA Address 1;
        public string trAdd2;			// MA Address 2;
        public string trAdd3;			// MA Address 3;
        public string trCity;			// MA City;
        public string trZip;			// MA Pincode;
        public string trState;			// MA State;
        public string trCountry;		// MA Country;
        public string trTel1;			// MA Phone 1;
        public string trTel2;			// MA Phone 2;
        public string trFax;			// MA Fax;
        public string trMobile;			// MA Mobile;
        public string trEmail1;			// Email-1;
        public string trEmail2;			// Email-2;
        public string trWeb;			// Web Site;
        public string trContNm;			// Contact Person;
    }
    /// <summary>
    /// Same layout as crTrvAgent. A field added to one agent struct is not added to the others.
    /// </summary>
    public struct crTrvAgentRTR
    {
        public string trCode;			// MA Code;
        public string trName;			// MA Name;
        public string trAdd1;			// MA Address 1;
        public string trAdd2;			// MA Address 2;
        public string trAdd3;			// MA Address 3;
        public string trCity;			// MA City;
        public string trZip;			// MA Pincode;
        public string trState;			// MA State;
        public string trCountry;		// MA Country;
        public string trTel1;			// MA Phone 1;
        public string trTel2;			// MA Phone 2;
        public string trFax;			// MA Fax;
        public string trMobile;			// MA Mobile;
        public string trEmail1;		    // Email-1;
        public string trEmail2;		    // Email-2;
        public string trWeb;		    // Web Site;
        public string trContNm;		    // Contact Person;
    }
    /// <summary>
    /// Same layout as crTrvAgent, with all fields null by default.
    /// </summary>
    public struct crTrvAgentSNX
    {
        public string trCode;			// MA Code;
        public string trName;			// MA Name;
        public string trAdd1;			// MA Address 1;
        public string trAdd2;			// MA Address 2;
        public string trAdd3;			// MA Address 3;
        public string trCity;			// MA City;
        public string trZip;			// MA Pincode;
        public string trState;			// MA State;
        public string trCountry;		// MA Country;
        public string trTel1;			// MA Phone 1;
        public string trTel2;			// MA Phone 2;
        public string trFax;			// MA Fax;
        public string trMobile;			// MA Mobile;
        public string trEmail1;			// Email-1;
        public string trEmail2;			// Email-2;
        public string trWeb;			// Web Site;
        public string trContNm;			// Contact Person;
    }
    /// <summary>
    /// Same layout as crTrvAgent, with all fields null by default.
    /// </summary>
    public struct crTrvAgentSTM
    {
        public string trCode;			// MA Code;
        public string trName;			// MA Name;
        public string trAdd1;			// MA Address 1;
        public string trAdd2;			// MA Address 2;
        public string trAdd3;			// MA Address 3;
        public string trCity;			// MA City;
        public string trZip;			// MA Pincode;
        public string trState;			// MA State;
        public string trCountry;		// MA Country;
        public string trTel1;			// MA Phone 1;
        public string trTel2;			// MA Phone 2;
        public string trFax;			// MA Fax;
        public string trMobile;			// MA Mobile;
        public string trEmail1;			// Email-1;
        public string trEmail2;			// Email-2;
        public string trWeb;			// Web Site;
        public string trContNm;			// Contact Person;
    }
    /// <summary>
    /// Same layout as crTrvAgent, with all fields null by default.
    /// </summary>
    public struct crTrvAgentTC
    {
        public string trCode;			// MA Code;
        public string trName;			// MA Name;
        public string trAdd1;			// MA Address 1;
        public string trAdd2;			// MA Address 2;
        public string trAdd3;			// MA Address 3;
        public string trCity;			// MA City;
        public string trZip;			// MA Pincode;
        public string trState;			// MA State;
        public string trCountry;		// MA Country;
        public string trTel1;			// MA Phone 1;
        public string trTel2;			// MA Phone 2;
        public string trFax;			// MA Fax;
        public string trMobile;			// MA Mobile;
        public string trEmail1;			// Email-1;
        public string trEmail2;			// Email-2;
        public string trWeb;			// Web Site;
        public string trContNm;			// Contact Person;
    }
}
