/*
 * Launches the ChannelManager program as a child process on a free loopback port with a private
 * data folder, and gives tests file-level access to that folder. Queue writes files under
 * queue/<channel>/<hotel>/, Delivered looks under delivered/, and Posts reads the request bodies
 * saved under posts/. Dispose kills the process and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>stubs/ChannelManager (built with the solution) on a free port with its own data folder.</summary>
    public sealed class ChannelManagerStandIn : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// A fresh temporary folder per instance, passed as --data, so instances do not share
        /// queues or posts.
        /// </summary>
        public readonly string Data = Path.Combine(Path.GetTempPath(), "cm-" + Guid.NewGuid().ToString("N").Substring(0, 12));
        public string Url { get; }

        public ChannelManagerStandIn()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output to the folder holding HotelBackOffice.slnx; if none is
            // found, root stays the output folder.
            for (var d = new DirectoryInfo(root); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "HotelBackOffice.slnx"))) { root = d.FullName; break; }
            // Of the ChannelManager.dll files found in the two candidate folders, only those with
            // a runtimeconfig.json, which the dotnet host needs to run them, are kept, and the
            // newest wins.
            string dll = new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "ChannelManager"), Path.Combine(root, "stubs", "ChannelManager", "bin") }
                .Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "ChannelManager.dll", SearchOption.AllDirectories))
                .Where(p => File.Exists(Path.ChangeExtension(p, ".runtimeconfig.json"))).OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault()
                ?? throw new InvalidOperationException("stubs/ChannelManager is not built: run `dotnet build HotelBackOffice.slnx` first.");
            string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH");
            // DOTNET_HOST_PATH is used when it names an existing file; otherwise dotnet is taken
            // from PATH.
            process = Process.Start(new ProcessStartInfo(string.IsNullOrEmpty(dotnet) || !File.Exists(dotnet) ? "dotnet" : dotnet,
                "\"" + dll + "\" --port " + port + " --data \"" + Data + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // The first output line is taken as readiness. A null line means the process ended
            // first, and no line within 60 seconds also counts as a failed start.
            var first = process.StandardOutput.ReadLineAsync();
            if (!first.Wait(TimeSpan.FromSeconds(60)) || first.Result == null) { Dispose(); throw new InvalidOperationException("ChannelManager did not start."); }
            Url = "http://127.0.0.1:" + port + "/";
        }

        public void Queue(string channel, string hotel, string name, string xml)
        {
            string dir = Path.Combine(Data, "queue", channel, hotel);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name), xml);
        }

        public bool Delivered(string channel, string hotel, string name) => File.Exists(Path.Combine(Data, "delivered", channel, hotel, name));

        // The bodies posted to a path (all of them without one) that the stand-in kept, oldest first.
        public List<string> Posts(string path = null)
        {
            string dir = Path.Combine(Data, "posts");
            if (!Directory.Exists(dir)) return new List<string>();
            // Saved file names carry the path with its slashes turned into underscores, so
            // "PMS/Receive" is matched as "_PMS_Receive.".
            string key = "_" + path?.Replace('/', '_') + ".";
            return Directory.GetFiles(dir).Where(p => path == null || Path.GetFileName(p).Contains(key)).OrderBy(p => p).Select(File.ReadAllText).ToList();
        }

        public void Dispose()
        {
            // Kill is followed by up to 5 seconds of waiting, and an InvalidOperationException
            // from either call is ignored.
            try { if (!process.HasExited) { process.Kill(); process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
