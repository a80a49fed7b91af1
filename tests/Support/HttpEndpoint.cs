using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Support
{
    /// <summary>
    /// A channel's HTTP end for one test, on 127.0.0.1 and a free port: keeps every body posted to it in Posts
    /// and answers text/xml with what reply makes of the body, under the status code Fail holds when set.
    /// Dispose stops it.
    /// </summary>
    public class HttpEndpoint : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Func<string, string> reply;
        public readonly List<string> Posts = new List<string>();
        public int Fail;
        public string Url { get; }

        public HttpEndpoint(Func<string, string> reply)
        {
            this.reply = reply;
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Url = "http://127.0.0.1:" + port + "/cm/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    var c = listener.GetContext();
                    string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (Posts) Posts.Add(body);
                    byte[] answer = Encoding.UTF8.GetBytes(reply(body));
                    if (Fail != 0) c.Response.StatusCode = Fail;
                    c.Response.ContentType = "text/xml";
                    c.Response.OutputStream.Write(answer, 0, answer.Length);
                    c.Response.Close();
                }
            }
            catch (Exception) { }
        }

        public void Dispose() { listener.Close(); }
    }
}
