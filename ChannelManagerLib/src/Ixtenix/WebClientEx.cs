/*
 * A WebClient that applies its Timeout property, in milliseconds, to every request it creates.
 */
using System;
using System.Net;

namespace ChannelManagerLib.Ixtenix
{
    public class WebClientEx : WebClient
    {
        private int _timeout;
        public int Timeout
        {
            get
            {
                return this._timeout;
            }
            set
            {
                this._timeout = value;
            }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest objWebRequest = base.GetWebRequest(address);
            // This holds 0 until Timeout is assigned.
            objWebRequest.Timeout = this.Timeout;
            return objWebRequest;
        }
    }
}
