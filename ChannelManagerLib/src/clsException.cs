using System.Xml;

namespace ChannelManagerLib
{
    /// <summary>
    /// The OTA error reply a channel gets back when a booking message is refused: the reply
    /// element the caller names (OTA_HotelResNotifRS, OTA_HotelResModifyNotifRS, OTA_CancelRS,
    /// ...) holding Errors/Error, with the message in ShortText (where the Inter classes read it).
    /// </summary>
    public class clsException
    {
        public string HotelCodeEr { get; set; }

        public XmlDocument crError(string crRsName, string crMsg, string crTknNo, string crTimeSpan)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.AppendChild(xDoc.CreateXmlDeclaration("1.0", "UTF-8", null));
            fnOtaError(xDoc, "", crRsName, crMsg, crTknNo, crTimeSpan);
            return xDoc;
        }

        // Appends the reply element (in namespace crNs) with its Errors/Error to xParent.
        internal XmlElement fnOtaError(XmlNode xParent, string crNs, string crRsName, string crMsg, string crTknNo, string crTimeSpan)
        {
            XmlElement xRoot = fnElement(xParent, crNs, crRsName, "EchoToken", crTknNo, "TimeStamp", crTimeSpan, "Target", "Production", "Version", "1.000");
            if (!string.IsNullOrEmpty(HotelCodeEr)) xRoot.SetAttribute("HotelCode", HotelCodeEr);
            fnElement(fnElement(xRoot, crNs, "Errors"), crNs, "Error", "Type", "3", "ShortText", crMsg);
            return xRoot;
        }

        internal static XmlElement fnElement(XmlNode xParent, string crNs, string crName, params string[] crAttrs)
        {
            XmlElement xElem = (xParent.OwnerDocument ?? (XmlDocument)xParent).CreateElement(crName, crNs);
            for (int i = 0; i + 1 < crAttrs.Length; i += 2) xElem.SetAttribute(crAttrs[i], crAttrs[i + 1]);
            return (XmlElement)xParent.AppendChild(xElem);
        }

        internal const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/", OtaNs = "http://www.opentravel.org/OTA/2003/05";
    }

    /// <summary>
    /// STM's error reply: the OTA reply for the booking mode (N new, A modify, C cancel) naming
    /// the message GUID it answers (UniqueID Type 16), in a SOAP envelope whose header carries
    /// the WS-Security user name token.
    /// </summary>
    public class clsExceptionSTM
    {
        public XmlDocument crError(string crMsg, string crTknNo, string crTimeSpan, string crSoapUserId, string crSoapPsw, string criHRMsgId, string crRMode)
        {
            const string wsseNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
            string otaNs = clsException.OtaNs;
            XmlDocument xDoc = new XmlDocument();
            XmlElement xEnv = clsException.fnElement(xDoc, clsException.SoapNs, "soap:Envelope");
            XmlElement xToken = clsException.fnElement(clsException.fnElement(clsException.fnElement(xEnv, clsException.SoapNs, "soap:Header"), wsseNs, "wsse:Security"), wsseNs, "wsse:UsernameToken");
            clsException.fnElement(xToken, wsseNs, "wsse:Username").InnerText = crSoapUserId;
            clsException.fnElement(xToken, wsseNs, "wsse:Password", "Type", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText").InnerText = crSoapPsw;
            string crRsName = crRMode == "C" ? "OTA_CancelRS" : crRMode == "A" ? "OTA_HotelResModifyNotifRS" : "OTA_HotelResNotifRS";
            XmlElement xRs = new clsException().fnOtaError(clsException.fnElement(xEnv, clsException.SoapNs, "soap:Body"), otaNs, crRsName, crMsg, crTknNo, crTimeSpan);
            if (!string.IsNullOrEmpty(criHRMsgId))
                clsException.fnElement(clsException.fnElement(clsException.fnElement(xRs, otaNs, "HotelReservations"), otaNs, "HotelReservation"), otaNs, "UniqueID", "Type", "16", "ID", criHRMsgId);
            return xDoc;
        }
    }

    /// <summary>DEDGE answers in the same envelope as STM.</summary>
    public class clsExceptionDEDGE : clsExceptionSTM
    {
    }

    /// <summary>
    /// SNX's error reply, as text: the OTA reply the caller names with the CRS and PMS
    /// confirmation numbers (as in its success reply), in a SOAP envelope with the HTNG header.
    /// </summary>
    public class clsExceptionSNX
    {
        public string crError(string crRsName, string crMsg, string crTknNo, string crTimeSpan, string crSoapUserId, string crSoapPsw, string crCrsConfNo, string crPmsConfNo)
        {
            const string htngNs = "http://htng.org/1.1/Header/";
            string otaNs = clsException.OtaNs;
            XmlDocument xDoc = new XmlDocument();
            xDoc.AppendChild(xDoc.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement xEnv = clsException.fnElement(xDoc, clsException.SoapNs, "soap:Envelope");
            XmlElement xHeader = clsException.fnElement(clsException.fnElement(xEnv, clsException.SoapNs, "soap:Header"), htngNs, "HTNGHeader");
            XmlElement xFrom = clsException.fnElement(xHeader, htngNs, "From");
            clsException.fnElement(xFrom, htngNs, "systemId").InnerText = "WinHMS";
            XmlElement xCred = clsException.fnElement(xFrom, htngNs, "Credential");
            clsException.fnElement(xCred, htngNs, "userName").InnerText = crSoapUserId;
            clsException.fnElement(xCred, htngNs, "password").InnerText = crSoapPsw;
            clsException.fnElement(clsException.fnElement(xHeader, htngNs, "To"), htngNs, "systemId").InnerText = "SynxisCrs";
            clsException.fnElement(xHeader, htngNs, "timeStamp").InnerText = crTimeSpan;
            clsException.fnElement(xHeader, htngNs, "echoToken").InnerText = crTknNo;
            clsException.fnElement(xHeader, htngNs, "transactionId");
            clsException.fnElement(xHeader, htngNs, "action").InnerText = "Response";
            XmlElement xRs = new clsException().fnOtaError(clsException.fnElement(xEnv, clsException.SoapNs, "soap:Body"), otaNs, crRsName, crMsg, crTknNo, crTimeSpan);
            XmlElement xRes = clsException.fnElement(clsException.fnElement(xRs, otaNs, "HotelReservations"), otaNs, "HotelReservation");
            if (!string.IsNullOrEmpty(crCrsConfNo))
                clsException.fnElement(xRes, otaNs, "UniqueID", "Type", "14", "ID", crCrsConfNo, "ID_Context", "CrsConfirmNumber");
            if (!string.IsNullOrEmpty(crPmsConfNo))
                clsException.fnElement(clsException.fnElement(clsException.fnElement(xRes, otaNs, "ResGlobalInfo"), otaNs, "HotelReservationIDs"), otaNs, "HotelReservationID",
                    "ResID_Type", "14", "ResID_Value", crPmsConfNo, "ResID_Source", "PMS", "ResID_SourceContext", "PmsConfirmNumber");
            return xDoc.OuterXml;
        }
    }
}
