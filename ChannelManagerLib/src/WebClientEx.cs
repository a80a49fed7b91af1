/*
 * Extends WebClient so that each request it builds gets the Timeout chosen on this client.
 */
using System;
using System.Net;

namespace ChannelManagerLib
{
    public class WebClientEx : WebClient
    {
        int _timeout = 0;
        public int Timeout {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }
        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            // Runs for each request the client creates, so a Timeout change affects later calls;
            // if Timeout is never set, 0 in milliseconds replaces the request's own default.
            result.Timeout = this.Timeout;
            return result;
        }

    }
}
