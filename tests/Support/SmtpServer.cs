using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Support
{
    /// <summary>
    /// An SMTP server for one test: Debian's aiosmtpd (python3 -m aiosmtpd -n) on 127.0.0.1 and a free port,
    /// which prints every mail it receives; Output holds what it printed. Dispose stops it.
    /// </summary>
    public sealed class SmtpServer : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public int Port { get; }

        public SmtpServer()
        {
            Port = FreePort();
            var psi = new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["PYTHONUNBUFFERED"] = "1";
            process = Process.Start(psi);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            Dispose();
            throw new InvalidOperationException("aiosmtpd did not start on port " + Port);
        }

        public string Output { get { lock (output) return output.ToString(); } }

        /// <summary>Waits up to 10 s for a printed mail that contains the text; returns all output.</summary>
        public string WaitFor(string text)
        {
            for (int i = 0; i < 100 && !Output.Contains(text); i++) Thread.Sleep(100);
            return Output;
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            try { if (!process.HasExited) { process.Kill(); process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }
}
