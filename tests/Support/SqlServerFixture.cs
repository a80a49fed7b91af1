using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit gives every class marked [Collection("sql")] this one fixture and does not run those
    /// classes in parallel with each other.
    /// </summary>
    [CollectionDefinition("sql")]
    public class SqlCollection : ICollectionFixture<SqlServerFixture> { }

    /// <summary>
    /// Runs the SQL Server stand-in (stubs/SqlServer, built with the solution) on a free port with a fresh
    /// data folder for the tests of the "sql" collection. Each database a test asks for is made from db/*.sql.
    /// Set SQLSERVER_TRACE to a file path to get every statement the stand-in runs written there.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        readonly Process process;
        readonly string dataDir;
        int counter;

        public int Port { get; }
        public string Server => "127.0.0.1," + Port;

        public SqlServerFixture()
        {
            string root = RepoRoot();
            string dll = StandInDll(root);
            dataDir = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            Directory.CreateDirectory(dataDir);
            string trace = Environment.GetEnvironmentVariable("SQLSERVER_TRACE");
            string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH");
            if (string.IsNullOrEmpty(dotnet) || !File.Exists(dotnet)) dotnet = "dotnet";
            var psi = new ProcessStartInfo(dotnet,
                "\"" + dll + "\" --port 0 --until-stdin-closes --data \"" + dataDir + "\" --schema \"" + Path.Combine(root, "db") + "\"" +
                (string.IsNullOrEmpty(trace) ? "" : " --trace"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            process = Process.Start(psi);
            // Stderr is always drained. It goes to the trace file only when SQLSERVER_TRACE is
            // set. The lock on dataDir keeps concurrent appends from interleaving.
            process.ErrorDataReceived += (s, e) =>
            {
                if (e.Data != null && !string.IsNullOrEmpty(trace)) lock (dataDir) File.AppendAllText(trace, e.Data + Environment.NewLine);
            };
            process.BeginErrorReadLine();
            var firstLine = process.StandardOutput.ReadLineAsync();
            if (!firstLine.Wait(TimeSpan.FromSeconds(60)) || firstLine.Result == null)
            {
                // Nothing waits for the exit here, and dataDir is not deleted on this path.
                try { process.Kill(); } catch (InvalidOperationException) { }
                throw new InvalidOperationException("The SQL Server stand-in (" + dll + ") did not start.");
            }
            Port = int.Parse(firstLine.Result.Substring(firstLine.Result.LastIndexOf(':') + 1));
        }

        // The folder holding HotelBackOffice.slnx, above the test assembly, this source file or the current folder.
        static string RepoRoot([CallerFilePath] string source = "")
        {
            // With an empty caller path GetDirectoryName returns null, which the loop below skips.
            foreach (var start in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(source), Directory.GetCurrentDirectory() })
            {
                for (var d = start == null ? null : new DirectoryInfo(start); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "HotelBackOffice.slnx"))) return d.FullName;
            }
            throw new InvalidOperationException("HotelBackOffice.slnx not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        // The newest SqlServer.dll built beside the tests (artifacts layout) or under stubs/SqlServer/bin.
        static string StandInDll(string root)
        {
            var candidates = new[]
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "SqlServer"),
                Path.Combine(root, "stubs", "SqlServer", "bin"),
            };
            var found = candidates.Where(Directory.Exists)
                .SelectMany(d => Directory.GetFiles(d, "SqlServer.dll", SearchOption.AllDirectories))
                .Where(f => File.Exists(Path.ChangeExtension(f, ".runtimeconfig.json")))
                .OrderByDescending(File.GetLastWriteTimeUtc)
                .FirstOrDefault();
            return found ?? throw new InvalidOperationException("stubs/SqlServer is not built: run `dotnet build HotelBackOffice.slnx` first.");
        }

        /// <summary>A new database, made from db/*.sql, with a unique name starting with prefix.</summary>
        public string NewDatabase(string prefix)
        {
            // Non-alphanumerics become '_' and a null prefix becomes "db". The shared counter
            // starts at 0, so the first call with "pbx" gives "pbx_1". Interlocked keeps names
            // unique across concurrent callers.
            string name = Regex.Replace(prefix ?? "db", "[^A-Za-z0-9_]", "_") + "_" + Interlocked.Increment(ref counter);
            using (var c = new SqlConnection(ConnectionString(name))) c.Open();
            return name;
        }

        /// <summary>
        /// Pooling=false closes every connection for real, so no idle session outlives a call.
        /// </summary>
        public string ConnectionString(string db) =>
            "Data Source=" + Server + ";Initial Catalog=" + db + ";User ID=sa;Password=sa;Pooling=false";

        public void Exec(string db, string sql)
        {
            using (var c = new SqlConnection(ConnectionString(db)))
            using (var cmd = new SqlCommand(sql, c))
            {
                c.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public object Scalar(string db, string sql)
        {
            using (var c = new SqlConnection(ConnectionString(db)))
            using (var cmd = new SqlCommand(sql, c))
            {
                c.Open();
                return cmd.ExecuteScalar();
            }
        }

        public DataTable Query(string db, string sql)
        {
            using (var c = new SqlConnection(ConnectionString(db)))
            using (var cmd = new SqlCommand(sql, c))
            {
                c.Open();
                var t = new DataTable();
                using (var r = cmd.ExecuteReader()) t.Load(r);
                return t;
            }
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            try { process.StandardInput.Close(); } catch (IOException) { }
            try { if (!process.WaitForExit(5000)) process.Kill(); } catch (InvalidOperationException) { }
            // A locked or still-open file leaves the data folder behind instead of failing
            // teardown.
            try { Directory.Delete(dataDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
