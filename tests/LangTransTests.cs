using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LangTransLib;
using Xunit;

namespace Tests
{
    /// <summary>LANG: LangTrans.fnLangTrans detects the language at the detect address (the stubs/ChannelManager
    /// stand-in) and translates names in a listed language through rosette_api (003).</summary>
    public class LangTransTests : IClassFixture<LangTransTests.DetectServer>
    {
        public LangTransTests(DetectServer server) { LangTrans.DetectLangUrl = server.Url; }

        static string Translate(string name, string languages) =>
            new LangTrans { DetectLangKey = "test-key" }.fnLangTrans("api-key", name, languages);

        [Fact]
        public void DetectedNameIsTranslatedAndUndetectedOneReturnedAsGiven()
        {
            Assert.Equal("Dmitrij Ivanov", Translate("Дмитрий Иванов", "ru,ja"));
            Assert.Equal("Γιώργος", Translate("Γιώργος", "ru,ja"));      // Greek is detected but not listed
            Assert.Equal("12345", Translate("12345", "ru,ja"));          // no language detected
        }

        /// <summary>stubs/ChannelManager (built with the solution) on a free port, for its detect address.</summary>
        public sealed class DetectServer : IDisposable
        {
            readonly Process process;
            readonly string dataDir = Path.Combine(Path.GetTempPath(), "detect-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            public string Url { get; }

            public DetectServer()
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                string dll = new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "ChannelManager"), Path.Combine(RepoRoot(), "stubs", "ChannelManager", "bin") }
                    .Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "ChannelManager.dll", SearchOption.AllDirectories))
                    .Where(f => File.Exists(Path.ChangeExtension(f, ".runtimeconfig.json"))).OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault()
                    ?? throw new InvalidOperationException("stubs/ChannelManager is not built: run `dotnet build HotelBackOffice.slnx` first.");
                string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH");
                var psi = new ProcessStartInfo(string.IsNullOrEmpty(dotnet) || !File.Exists(dotnet) ? "dotnet" : dotnet,
                    "\"" + dll + "\" --port " + port + " --data \"" + dataDir + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
                process = Process.Start(psi);
                var first = process.StandardOutput.ReadLineAsync();
                if (!first.Wait(TimeSpan.FromSeconds(60)) || first.Result == null) { Dispose(); throw new InvalidOperationException("ChannelManager did not start."); }
                Url = "http://127.0.0.1:" + port + "/0.2/detect";
            }

            static string RepoRoot()
            {
                for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "HotelBackOffice.slnx"))) return d.FullName;
                return Directory.GetCurrentDirectory();
            }

            public void Dispose()
            {
                try { if (!process.HasExited) { process.Kill(); process.WaitForExit(5000); } } catch (InvalidOperationException) { }
                try { Directory.Delete(dataDir, true); } catch (IOException) { }
            }
        }
    }
}
