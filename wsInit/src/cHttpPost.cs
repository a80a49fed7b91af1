/*
 * Sends wParam as a UTF-8 XML body by POST and returns the reply body only for status 200. Every
 * call overwrites the static wHttpRespCode, which is shared by all callers: a status returned
 * without an exception, a WebException carrying a response, and one without a response each set it
 * differently. Read the code right after the post, before any other post can replace it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace wsInit
{
    /// <summary>
    /// Posts XML to a URL. wHttpPost returns the response body on status 200 and "" otherwise;
    /// wHttpRespCode holds the HTTP status of the last post as text, "999" when there was no response.
    /// </summary>
    public static class cHttpPost
    {
        /// <summary>
        /// Holds "" until the first post.
        /// </summary>
        public static string wHttpRespCode = "";

        public static string wHttpPost(string wURL, string wParam)
        {
            try
            {
                // This is a process-wide setting, applied again on each call, that allows TLS 1.0
                // through 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(wURL);
                httpRequest.KeepAlive = false;
                httpRequest.Method = "POST";
                httpRequest.ContentType = "text/xml; charset=utf-8";
                try
                {
                    byte[] bt = Encoding.UTF8.GetBytes(wParam);
                    // The length is the UTF-8 byte count, not the character count, so multi-byte
                    // text is sent in full.
                    httpRequest.ContentLength = bt.Length;
                    Stream st = httpRequest.GetRequestStream();
                    st.Write(bt, 0, bt.Length);
                    st.Close();

                    HttpWebResponse objHttpWebResponse = (HttpWebResponse)httpRequest.GetResponse();
                    // GetHashCode on the enum yields its underlying number, so OK becomes "200".
                    wHttpRespCode = objHttpWebResponse.StatusCode.GetHashCode().ToString();
                    if (objHttpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        StreamReader sr = new StreamReader(objHttpWebResponse.GetResponseStream());
                        string results = sr.ReadToEnd();
                        sr.Close();
                        objHttpWebResponse.Close();
                        return results;
                    }
                    objHttpWebResponse.Close();
                    return "";
                }
                catch (WebException ex)
                {
                    // Error statuses such as 500 surface here with the response attached, which is
                    // how "500" gets recorded.
                    if (ex.Response != null)
                        wHttpRespCode = ((HttpWebResponse)ex.Response).StatusCode.GetHashCode().ToString();
                    else
                        wHttpRespCode = "999";
                    return "";
                }
            }
            catch (WebException)
            {
                // A WebException raised outside the inner block also records "999".
                wHttpRespCode = "999";
                return "";
            }
        }
    }
}
